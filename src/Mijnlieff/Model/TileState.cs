namespace Mijnlieff.Model
{
	/// <summary>
	/// Symbol gives Played '1' and Unplayed '0' for text dumps.
	/// </summary>
	public enum TileState
	{
		Unplayed,
		Played,
	};

	public static class TileStateExtensions
	{
		public static char Symbol(this TileState a_obj)
		{
			return a_obj == TileState.Played ? '1' : '0';
		}
	}
}
