/*
 * Maps Played to 1 and every other tile state to 0.
 */
namespace Mijnlieff.Model
{
	public static class TileStateExtensions
	{
		public static char Symbol(this TileState a_state)
		{
			return a_state == TileState.Played ? '1' : '0';
		}
	}
}
