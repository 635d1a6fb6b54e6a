namespace Mijnlieff.Model
{
	public static class TileColourExtensions
	{
		public static char Symbol(this TileColour a_obj)
		{
			return a_obj == TileColour.Light ? '^' : 'v';
		}
	}
}
