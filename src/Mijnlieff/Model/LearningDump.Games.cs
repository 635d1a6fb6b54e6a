using System.Collections.Generic;

namespace Mijnlieff.Model
{
    public partial class LearningDump
    {
        /// <summary>
        /// No prepopulated games ship, so the list starts empty.
        /// </summary>
        static LearningDump()
        {
            gameDumpList = new List<GameDump>();
        }
    }
}
