/*
 * IsHuman is true only for the Local and Remote player types.
 */
namespace Mijnlieff.Model
{
	public static class PlayerTypeExtensions
	{
		public static bool IsHuman (this PlayerType a_player)
		{
			return a_player == PlayerType.Local || a_player == PlayerType.Remote;
		}
	}
}
