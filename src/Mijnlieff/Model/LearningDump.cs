/*
 * Exposes one static, process-wide list of game dumps.
 */
using System.Collections.Generic;

namespace Mijnlieff.Model
{
    public partial class LearningDump
    {
        /// <summary>
        /// Starts null until assigned, so callers must assign before use.
        /// </summary>
        public static List<GameDump> gameDumpList;
    }
}
