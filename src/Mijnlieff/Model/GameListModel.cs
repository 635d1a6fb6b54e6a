/*
 * A plain list of game models; it adds only a parameterless constructor.
 */
using System.Collections.Generic;

namespace Mijnlieff.Model
{
	public class GameListModel : List<GameModel>
	{
		#region publik
		#region funktioner
		public GameListModel()
			: base()
		{
		}
		#endregion
		#endregion privat
	}
}
