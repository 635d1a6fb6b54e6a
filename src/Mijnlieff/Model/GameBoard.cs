/*
 * Enums describing tiles, turn syncing, game outcomes, player kinds and difficulty for the board
 * model.
 */
namespace Mijnlieff.Model
{
	public enum TileType
	{
		Diagonal,
		Straight,
		Puller,
		Pusher,
		/// <summary>
		/// Declared last, so it holds value 4 after the four tile kinds at 0 to 3.
		/// </summary>
		None
	}

	public enum TileState
	{
		Stacked,
		Played
	}

	public enum TileColour
	{
		Light,
		Dark
	}

	public enum TurnState
	{
		NotYetSynced,
		Synced,
		NotYetDisplayed
	}

	public enum GameState
	{
		NotPlaying,
		ChallengeSent,
		ChallengeReceived,
		YourTurn,
		OpponentsTurn,
		InProgress,
		YouWon,
		OpponentWon,
		Draw,
		LightWon,
		DarkWon,
		LightResigned,
		DarkResigned,
		Deleted,
		Locked
	}

	public enum PlayerType
	{
		Local,
		AI,
		Remote,
		Anonymous
	}

	public enum ToughnessType
	{
		Tutorial,
		Easy,
		Medium,
		Tough
	}
}
