/*
 * Maps Light to ^ and every other tile colour to v.
 */
namespace Mijnlieff.Model
{
	public static class TileColourExtensions
	{
		public static char Symbol(this TileColour a_colour)
		{
			return a_colour == TileColour.Light ? '^' : 'v';
		}
	}
}
