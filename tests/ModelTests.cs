using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Mijnlieff.Controller;
using Mijnlieff.Model;
using SELROZA;
using UnityEngine;
using Xunit;

public class ModelTests
{
	/// <summary>
	/// Gives the model a fresh learning model and no achievement manager; the update hook does
	/// nothing.
	/// </summary>
	class Controller : IGameController
	{
		public LearningModel learningModel = new LearningModel();
		public LearningModel GetLearningModel() { return learningModel; }
		public AchievementManager GetAchievementManager() { return null; }
		public void ModelUpdateWorking() { }
	}

	static GameModel NewGame(PlayerModel a_light, PlayerModel a_dark, IGameController a_controller = null)
	{
		TrayLayout layout = TrayLayout.standardLayoutArray[0];
		GameModel game = new GameModel(a_controller ?? new Controller());
		game.Initialise(layout.columns, layout.rows);
		game.SetLayout(layout);
		game.SetPlayer(0, a_light);
		game.SetPlayer(1, a_dark);
		return game;
	}

	static PlayerModel Viking(TileColour a_colour, int a_rank)
	{
		return new PlayerModel(a_colour, VikingModel.GetVikingByRank(a_rank));
	}

	/// <summary>
	/// The tile takes the colour of the player on turn. The result holds one coordinate array per
	/// line of three that the tile completed, so a corner tile that closes both a row and a column
	/// gives two.
	/// </summary>
	static List<GridCoordinate[]> Place(GameModel a_game, TileType a_type, int a_column, int a_row)
	{
		return a_game.PlaceTile(new TileModel(a_game.CurrentPlayer.tileColour, a_type), new GridCoordinate(a_column, a_row));
	}

	/// <summary>
	/// Lines of three of each colour on the finished grid, found afresh.
	/// </summary>
	static int[] CountLines(GridModel a_grid)
	{
		int[] lines = new int[2];
		// Only four forward directions are tried from each cell, so each line is counted once,
		// from its first cell. A row of four tiles of one colour counts as two lines: cells 0 to 2
		// and cells 1 to 3.
		int[,] directions = { { 1, 0 }, { 1, 1 }, { 0, 1 }, { -1, 1 } };
		for (int c = 0; c < a_grid.Columns; c++)
			for (int r = 0; r < a_grid.Rows; r++)
				for (int d = 0; d < 4; d++)
				{
					// A null cell or a null tile leaves a null in the trio, and the check below
					// then fails.
					TileModel[] trio = Enumerable.Range(0, 3).Select(i => a_grid.GetCell(c + i * directions[d, 0], r + i * directions[d, 1])?.tile).ToArray();
					if (trio.All(t => t != null && t.colour == trio[0].colour))
						lines[(int)trio[0].colour]++;
				}
		return lines;
	}

	[Fact]
	public void TwoVikingsPlayAGameToItsEnd()
	{
		GameModel game = NewGame(Viking(TileColour.Light, 1), Viking(TileColour.Dark, 2));
		while (!game.state.IsGameOver())
		{
			// The game's first turn takes its moves from the grid's initial list; every later turn
			// uses the cells that the previous tile left open.
			List<GridCoordinate> moves = game.currentTurnIndex == 0 ? game.grid.GetValidInitialMoveList() : game.GetHighlightList();
			if (moves.Count == 0)
			{
				game.AddBlockedTurn();
			}
			else
			{
				// The AI is fed 0.05 seconds of run time for every 2 milliseconds of real time
				// until it stops. Its chosen turn is then read, and that turn must be one of the
				// allowed moves.
				game.StartAI();
				// As GameController's frames do: the clock runs and the AI is told to hurry or stop.
				while (game.IsAIWorking())
				{
					Thread.Sleep(2);
					game.AddAIRunTime(0.05f);
					game.GetAIProgress();
				}
				game.ReadAIState();
				TurnModel turn = game.CurrentPlayer.suggestedTurn;
				Assert.Contains(turn.position, moves);
				Place(game, turn.tileType, turn.position.column, turn.position.row);
			}
			game.NextTurn();
		}

		// At the end the player left on turn has no tile on its stack, and the scores equal a
		// fresh count of lines.
		Assert.Empty(game.grid.stackArray[game.currentPlayer]);
		Assert.Equal(CountLines(game.grid), game.scoreList);
		// With no local player, GetGameOverState takes seat 1 as "you".
		GameState expected = game.scoreList[0] == game.scoreList[1] ? GameState.Draw : game.scoreList[1] > game.scoreList[0] ? GameState.YouWon : GameState.OpponentWon;
		Assert.Equal(expected, game.state);
	}

	/// <summary>
	/// Gives Dark's allowed cells after Light's first tile, as a set so that the order of the
	/// highlight list does not matter.
	/// </summary>
	static HashSet<GridCoordinate> MovesAfter(TileType a_type, int a_column, int a_row)
	{
		GameModel game = NewGame(Viking(TileColour.Light, 1), Viking(TileColour.Dark, 2));
		Place(game, a_type, a_column, a_row);
		game.NextTurn();
		return new HashSet<GridCoordinate>(game.GetHighlightList());
	}

	/// <summary>
	/// Reads the numbers as column, row pairs; the integer halving drops a trailing odd number.
	/// </summary>
	static HashSet<GridCoordinate> Cells(params int[] a_pairs)
	{
		return new HashSet<GridCoordinate>(Enumerable.Range(0, a_pairs.Length / 2).Select(i => new GridCoordinate(a_pairs[2 * i], a_pairs[2 * i + 1])));
	}

	[Fact]
	public void EachTileTypeSaysWhereTheNextPlayerMayGo()
	{
		// On the 4 by 4 grid, a Straight at (1,1) opens the other three cells of its row and of
		// its column, six in all. A Diagonal there opens the five other cells on its two
		// diagonals.
		Assert.Equal(Cells(0, 1, 2, 1, 3, 1, 1, 0, 1, 2, 1, 3), MovesAfter(TileType.Straight, 1, 1));
		Assert.Equal(Cells(0, 0, 2, 2, 3, 3, 2, 0, 0, 2), MovesAfter(TileType.Diagonal, 1, 1));
		// A Puller in the corner leaves only its three neighbours. A Pusher there leaves the other
		// twelve: 16 cells less itself and those three.
		Assert.Equal(Cells(1, 0, 0, 1, 1, 1), MovesAfter(TileType.Puller, 0, 0));
		HashSet<GridCoordinate> pushed = MovesAfter(TileType.Pusher, 0, 0);
		Assert.Equal(12, pushed.Count);
		Assert.DoesNotContain(new GridCoordinate(1, 1), pushed);
	}

	[Fact]
	public void LinesScoreAndABlockedPlayerPasses()
	{
		GameModel game = NewGame(Viking(TileColour.Light, 1), Viking(TileColour.Dark, 2));
		// Light and Dark in turn; none makes a line of three.
		TileType[] types = { TileType.Straight, TileType.Pusher, TileType.Straight, TileType.Pusher, TileType.Diagonal, TileType.Puller, TileType.Diagonal, TileType.Puller };
		// Read as column, row pairs, Light plays (1,0), (2,0), (0,1) and (0,2), and Dark plays
		// (3,0), (3,3), (1,1) and (1,3).
		int[] cells = { 1, 0, 3, 0, 2, 0, 3, 3, 0, 1, 1, 1, 0, 2, 1, 3 };
		for (int i = 0; i < types.Length; i++)
		{
			Assert.Empty(Place(game, types[i], cells[2 * i], cells[2 * i + 1]));
			game.NextTurn();
		}

		// Light's corner completes a row and a column at once.
		Assert.Equal(2, Place(game, TileType.Puller, 0, 0).Count);
		// Two completed lines give Light 2 and leave Dark at 0.
		Assert.Equal(new[] { 2, 0 }, game.scoreList);

		// The Puller sends Dark next to (0,0), where every cell is taken: Dark passes, and Light
		// may then go anywhere.
		game.NextTurn();
		Assert.Empty(game.GetHighlightList());
		game.AddBlockedTurn();
		game.NextTurn();
		Assert.Equal(GameState.InProgress, game.state);
		Assert.Equal(0, game.currentPlayer);
		// After the pass every empty cell is open: 16 cells less the 9 tiles placed leaves 7.
		Assert.Equal(7, game.GetHighlightList().Count);
	}

	/// <summary>
	/// Awake sets up DataStorage, the config and the achievements, then stops (logged) at the
	/// games window that no scene gave it; the stand-in window takes its place.
	/// </summary>
	static GameController NewGameController()
	{
		Engine.Reset();
		// The folder is only named here, with a new name on each call. The prefs are forgotten so
		// nothing saved by an earlier test is read back.
		Application.dataFolder = Path.Combine(Path.GetTempPath(), "model-tests-" + Guid.NewGuid());
		PlayerPrefs.Forget();
		GameObject go = new GameObject("GameController");
		for (int i = 0; i < 3; i++)
			go.AddComponent<AudioSource>();
		GameController gc = go.AddComponent<GameController>();

		GameObject window = new GameObject("GamesWindow");
		window.SetActive(false);
		GameObject people = new GameObject("People");
		people.transform.SetParent(window.transform);
		new GameObject("Background").transform.SetParent(people.transform);
		gc.gamesWindowBehaviour = window.AddComponent<GamesWindowBehaviour>();
		gc.gamesWindowBehaviour.gameController = gc;
		gc.gamesWindowBehaviour.peopleButton = people.AddComponent<UIImageButton>();
		return gc;
	}

	[Fact]
	public void EverythingSavedComesBackFromStorage()
	{
		GameController gc = NewGameController();
		PlayerModel me = new PlayerModel(TileColour.Light, PlayerType.Local, "Me", "player");
		PlayerModel ulfrik = Viking(TileColour.Dark, 7);
		GameModel game = NewGame(me, ulfrik, gc);
		Place(game, TileType.Straight, 1, 0);
		game.NextTurn();
		Place(game, TileType.Pusher, 3, 3);
		game.NextTurn();
		// The game is saved to slot 0 after one tile each. The model read back must match it turn
		// for turn and seat by seat.
		DataStorage.SaveModel(0, game);
		GameModel readGame = DataStorage.ReadModel(0);
		Assert.Equal(game.turnList.Select(t => t.ToString()), readGame.turnList.Select(t => t.ToString()));
		Assert.Equal(TileType.Pusher, readGame.grid.GetCell(3, 3).tile.type);
		Assert.Equal(7, readGame.players[1].vikingModel.identity.rank);
		Assert.Equal(PlayerType.Local, readGame.players[0].type);
		// Dark has played one Pusher, so seven tiles remain on its stack.
		Assert.Equal(7, readGame.grid.stackArray[1].Count);

		gc.localPlayer = new Identity("Me", "m", "player", "me-pseudo", PlayerType.Local, 5) { facebookID = "fb1", avatarURL = "file:///me.png" };
		DataStorage.SaveLocalPlayer();
		Assert.True(DataStorage.LoadLocalPlayer());
		Assert.Equal(("me-pseudo", 5, "fb1", "file:///me.png", PlayerType.Local), (gc.localPlayer.pseudo, gc.localPlayer.rank, gc.localPlayer.facebookID, gc.localPlayer.avatarURL, gc.localPlayer.type));

		Identity friend = new Identity("Friend", null, "player", "friend-pseudo", PlayerType.Remote, 3);
		// The list holds a null slot and a summary with no opponent; both must come back as nulls.
		gc.gameSummaryList = new List<GameSummary> { new GameSummary(ulfrik, GameState.YouWon, DateTime.UtcNow), null, new GameSummary(friend, GameState.YourTurn, DateTime.UtcNow, "match-1"), new GameSummary(null, GameState.NotPlaying, DateTime.UtcNow) };
		gc.currentGameIndex = 2;
		DataStorage.SaveSummaries();
		gc.gameSummaryList = null;
		Assert.True(DataStorage.LoadSummaries());
		Assert.Equal(2, gc.currentGameIndex);
		Assert.Null(gc.gameSummaryList[1]);
		Assert.True(gc.gameSummaryList[0].Equals(new GameSummary(ulfrik, GameState.YouWon, DateTime.UtcNow)));
		Assert.Equal("match-1", gc.gameSummaryList[2].matchID);
		// The reloaded summary that has a match ID is expected to be marked out of date.
		Assert.True(gc.gameSummaryList[2].isOutOfDate);
		Assert.Null(gc.gameSummaryList[3].opponent);

		gc.statisticsModel = new StatisticsModel();
		// Seat 0 wins 5 to 3 and then draws 2 to 2. The entry kept under the viking's identity
		// must read one win, one draw and no loss.
		game.scoreList = new[] { 5, 3 };
		gc.statisticsModel.AddResult(game);
		game.scoreList = new[] { 2, 2 };
		gc.statisticsModel.AddResult(game);
		DataStorage.SaveStatisticsModel();
		gc.statisticsModel = null;
		Assert.True(DataStorage.LoadStatisticsModel());
		Statistics stats = gc.statisticsModel[ulfrik.vikingModel.identity];
		Assert.Equal((1, 1, 0), (stats.wins, stats.draws, stats.losses));

		// The layout's hash code keys the learning entries. The modifier for the one-turn opening
		// must be non-zero before saving, so that matching it after loading shows the entry
		// survived.
		int layout = game.grid.trayLayout.GetHashCode();
		gc.learningModel = new LearningModel();
		gc.learningModel.AddNewCompletedGameStoredGame(gc, "player", "U", 7, false, -3, layout, game.turnList);
		List<TurnModel> opening = game.turnList.Take(1).ToList();
		float modifier = gc.learningModel.GetHeuristicModifier(7, false, layout, opening);
		Assert.NotEqual(0f, modifier);
		DataStorage.SaveLearningModel();
		gc.learningModel = null;
		Assert.True(DataStorage.LoadLearningModel());
		Assert.Equal(modifier, gc.learningModel.GetHeuristicModifier(7, false, layout, opening));

		AchievementManager achievements = gc.achievementManager;
		achievements.AwardAchievement("Games100");
		// A light win on the portrait form of layout 5 is counted at index 5, and a dark win on
		// layout 0 at index 0. Two boards then have a win of either colour.
		achievements.GetBoardStat("Ulfrik").incLightWins(TrayLayout.standardLayoutArray[5].GetPortraitLayout().GetHashCode());
		achievements.GetBoardStat("Ulfrik").incDarkWins(layout);
		DataStorage.SaveAchievements();
		gc.achievementManager = new AchievementManager();
		Assert.True(DataStorage.LoadAchievements());
		Assert.Equal(1, gc.achievementManager.GetAchievement("Games100").achieved);
		AchievementBoardStat stat = gc.achievementManager.GetBoardStat("Ulfrik");
		Assert.Equal((1, 1, 2, 1), (stat.winsAsLight[5], stat.winsAsDark[0], stat.boardsWithWinOfEitherColour(), stat.boardsWithWinOfAColour()));
	}

	[Fact]
	public void PurchaseRecordIsKeptEncrypted()
	{
		Application.dataFolder = Path.Combine(Path.GetTempPath(), "model-tests-" + Guid.NewGuid());
		PlayerPrefs.Forget();
		ApplicationParameters.exosetPassword = "password";
		string record = "{\"noads\":\"Purchased\"}";
		DataStorage.SetEncryptedString("asp", record);
		// The stored value is Base64, and its decoded bytes must not show the record's plain text.
		Assert.DoesNotContain("noads", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(PlayerPrefs.GetString("asp"))));
		Assert.Equal(record, DataStorage.GetEncryptedString("asp", null));
		// A key that was never set gives the default passed in, here null.
		Assert.Null(DataStorage.GetEncryptedString("other", null));

		ApplicationParameters.exosetPassword = "another password";
		string read = null;
		// With a different password the read may throw or give other text; in both cases the
		// record must not come back.
		try
		{
			read = DataStorage.GetEncryptedString("asp", null);
		}
		catch (System.Security.Cryptography.CryptographicException)
		{
		}
		Assert.NotEqual(record, read);
	}

	[Fact]
	public void TheKeptNetworkLayerIsLaidOverTheConfigKeyByKeyAtLoad()
	{
		Application.dataFolder = Path.Combine(Path.GetTempPath(), "model-tests-" + Guid.NewGuid());
		// The kept file sets only winsBeforeRate. After loading, that key takes the file's value
		// of 1, winsBeforeNextReminder keeps 5 from the loaded assets, and the numbers arrive as
		// long.
		File.WriteAllText(Path.Combine(ZalvaRa.GetDocumentsPath(), "exoset.json"), "{\"Rate\": {\"winsBeforeRate\": 1}}");
		Exoset.SetBaseTextAsset(Resources.Load("Exoset/base") as TextAsset);
		Exoset.SetOverlayTextAsset(Resources.Load("Exoset/overlay-android") as TextAsset);
		Exoset.Load();
		Dictionary<string, object> rate = Exoset.GetBranchAsDictionary("Rate");
		Assert.Equal(1L, rate["winsBeforeRate"]);
		Assert.Equal(5L, rate["winsBeforeNextReminder"]);
	}
}
