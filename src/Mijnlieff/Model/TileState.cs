namespace Mijnlieff.Model
{
	public static class TileStateExtensions
	{
		public static char Symbol(this TileState a_obj)
		{
			return a_obj == TileState.Played ? '1' : '0';
		}
	}
}
