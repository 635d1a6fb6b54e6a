/*
 * Symbol indexes symbolList by the tile type's numeric value, which must lie between 0 and 4.
 */
namespace Mijnlieff.Model
{
	public static class TileTypeExtensions
	{
		public static char[] symbolList = { 'X', '+', 'H', '@', ' ' };

		public static char Symbol(this TileType a_tile)
		{
			return symbolList[(int)a_tile];
		}
	}
}
