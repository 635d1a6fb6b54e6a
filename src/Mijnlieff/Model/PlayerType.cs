namespace Mijnlieff.Model
{
	/// <summary>
	/// The declaration order is used by Identity.CompareTo for sorting.
	/// </summary>
	public enum PlayerType
	{
		Local,
		Remote,
		AI,
	};
	
	public static class PlayerTypeExtensions
	{
		public static bool IsHuman (this PlayerType a_player)
		{
			return a_player == PlayerType.Local || a_player == PlayerType.Remote;
		}
	}
}
