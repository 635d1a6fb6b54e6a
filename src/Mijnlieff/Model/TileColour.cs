namespace Mijnlieff.Model
{
	/// <summary>
	/// Symbol gives Blue '^' and Red 'v', for text dumps of the board.
	/// </summary>
	public enum TileColour
	{
		Blue,
		Red,
	};
	
	public static class TileColourExtensions
	{
		public static char Symbol(this TileColour a_obj)
		{
			return a_obj == TileColour.Blue ? '^' : 'v';
		}
	}
}
