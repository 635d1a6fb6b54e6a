/*
 * Holds one match: the grid, two players, per-player scores, the turn log and an AI search that
 * runs on a worker thread. A move goes through PlaceTile or AddBlockedTurn, which advance
 * currentTurnIndex, and then through NextTurn, which flips currentPlayer and decides whether the
 * game has ended. SetAIState feeds the AI from the grid, the stacks and the last turn. StartAI
 * launches the search, the caller then polls IsAIWorking while feeding AddAIRunTime, and
 * ReadAIState turns the top move into a suggestion. Serialize and Deserialize round-trip the match
 * as nested dictionaries and lists, and Deserialize also rebuilds which turns have already been
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Mijnlieff.Controller;
using Mijnlieff.Model.AI;

namespace Mijnlieff.Model
{
	public class GameModel
	{
		#region publik
		#region typer
		#endregion
		#region variabler
		public GridModel grid;
		/// <summary>
		/// Indexed by player index, 0 and 1. Stacks in GridModel are indexed by colour, and
		/// RemoveTile uses the same index for both.
		/// </summary>
		public PlayerModel[] players = new PlayerModel[2];
		/// <summary>
		/// Can hold more turns than have been applied to the grid. Only the first currentTurnIndex
		/// entries have been played or displayed.
		/// </summary>
		public List<TurnModel> turnList = new List<TurnModel>();
		public string matchID;
		public IGameController gameController;
		/// <summary>
		/// Either 0 or 1; NextTurn toggles between the two values.
		/// </summary>
		public int currentPlayer;
		public int[] scoreList = new int[2];
		public DateTime lastUpdate = DateTime.UtcNow;
		public GameState state;
		public bool isRandomMatch;
		/// <summary>
		/// Number of turns from turnList already applied. When PlaceTile or AddBlockedTurn runs
		/// with this below turnList.Count, it is applying an already recorded turn rather than
		/// appending a new one.
		/// </summary>
		public int currentTurnIndex;
		public AIModel ai;
		public Thread aiThread;
		/// <summary>
		/// Seconds accumulated through AddAIRunTime since the last StartAI. It drives the
		/// think-time limits in GetAIProgress.
		/// </summary>
		private float aiRunTime = 0;
		private float gameTime = 0;
		/// <summary>
		/// Chats waiting to be shown, each keyed by the turn index before which it appears.
		/// </summary>
		public List<ReceivedChat> pendingReceivedChat = new List<ReceivedChat>();
		#endregion
		#region funktioner
		public GameModel()
		{
		}

		public GameModel(IGameController a_gameController)
			: this()
		{
			gameController = a_gameController;
		}

		/// <summary>
		/// currentTurnIndex is left as it was; only the grid, the first player, the turn log, the
		/// scores and the state are reset.
		/// </summary>
		public void Initialise(int a_cols, int a_rows)
		{
			CreateGrid(a_cols, a_rows);
			currentPlayer = 0;     //Light always goes first
			turnList.Clear();
			scoreList[0] = 0;
			scoreList[1] = 0;
			state = GameState.InProgress;
		}

		public void AddGameTime(float a_delta)
		{
			gameTime += a_delta;
		}

		public float GetGameTime()
		{
			return gameTime;
		}

		/// <summary>
		/// Initialise is called on the stored model itself, so a caller handing in a shared
		/// PlayerModel resets it.
		/// </summary>
		public void SetPlayer(int a_index, PlayerModel a_model)
		{
			players[a_index] = a_model;
			players[a_index].Initialise();
		}

		public void CreateGrid(int a_cols, int a_rows)
		{
			grid = new GridModel(a_cols, a_rows);
		}

		public void SetLayout(TrayLayout a_trayLayout)
		{
			grid.SetLayout(a_trayLayout);
		}

		/// <summary>
		/// The tile is taken from its colour's stack and placed on the grid. Every three-in-a-row
		/// through the new position then counts one point for currentPlayer. The returned list
		/// holds those trios.
		/// </summary>
		public List<GridCoordinate[]> PlaceTile(TileModel a_tile, GridCoordinate a_position)
		{
			if (!grid.stackArray[(int)a_tile.colour].Remove(a_tile))
			{
				UnityEngine.Debug.Log("Failed to remove tile '" + a_tile + "' from stack");
			}

			grid.AddTile(a_tile, a_position);

			List<GridCoordinate[]> winningTrioList = grid.GetLinesIntersecting(a_position);
			UnityEngine.Debug.Log("Lines: " + winningTrioList.Count + ". Stack now has " + grid.stackArray[(int)a_tile.colour].Count + " tiles");

			scoreList[currentPlayer] += winningTrioList.Count;

			// Line achievements only count for the local player in games against a remote or AI
			// opponent.
			if (HasRemoteOpponent() || HasVikingOpponent())
			{
				if (players[currentPlayer].type == PlayerType.Local)
				{
					gameController.GetAchievementManager().IncLineAchievements(winningTrioList.Count);
				}
			}

			// The turn is already in turnList, so it is only marked Synced. Otherwise a new
			// NotYetSynced turn is appended and lastUpdate is refreshed.
			if (currentTurnIndex < turnList.Count)
			{
				turnList[currentTurnIndex].state = TurnState.Synced;
			}
			else
			{
				turnList.Add(new TurnModel(currentPlayer, a_position, a_tile.type, TurnState.NotYetSynced));
				SetTimestamp();
			}

			currentTurnIndex++;

			return winningTrioList;
		}

		/// <summary>
		/// A blocked turn is stored with GridCoordinate.Invalid and TileType.None. NextTurn and
		/// ConsecutiveBlockedCount recognise it by that tile type.
		/// </summary>
		public void AddBlockedTurn()
		{
			if (currentTurnIndex < turnList.Count)
			{
				turnList[currentTurnIndex].state = TurnState.Synced;
			}
			else
			{
				turnList.Add(new TurnModel(currentPlayer, GridCoordinate.Invalid, TileType.None, TurnState.NotYetSynced));
				SetTimestamp();
			}
			currentTurnIndex++;
		}

		/// <summary>
		/// The lines are counted before cm.tile is cleared, because GetLinesIntersecting reads the
		/// tile's colour at a_position. The tile goes back to the stack at a_playerIndex. turnList
		/// and currentTurnIndex are left unchanged.
		/// </summary>
		public void RemoveTile(int a_playerIndex, GridCoordinate a_position)
		{
			CellModel cm = grid.GetCell(a_position);
			List<GridCoordinate[]> winningTrioList = grid.GetLinesIntersecting(a_position);
			UnityEngine.Debug.Log("Lines: " + winningTrioList.Count);
			scoreList[a_playerIndex] -= winningTrioList.Count;

			grid.stackArray[a_playerIndex].Add(cm.tile);
			cm.tile = null;
		}

		public void SetTurnsSynced()
		{
			foreach (TurnModel tm in turnList)
			{
				tm.SetSynced();
			}
		}

		/// <summary>
		/// turnList must not be empty. The highlight list is built before currentPlayer flips, from
		/// the same grid and last turn. The game ends when the new current player has no tiles
		/// left, or when the last turn was blocked and no moves are highlighted. The return value
		/// is always true.
		/// </summary>
		public bool NextTurn()
		{
			TurnModel lastTurn = turnList[(turnList.Count - 1)];

			List<GridCoordinate> highlightList = GetHighlightList();
			UnityEngine.Debug.Log("Old player played at " + lastTurn.position + ". New player has " + highlightList.Count + " possible moves");

			currentPlayer = (currentPlayer == 0) ? 1 : 0;

			bool lastTurnPlaced = lastTurn.tileType != TileType.None;
			if (grid.stackArray[currentPlayer].Count == 0 || (!lastTurnPlaced && highlightList.Count == 0))
			{
				state = GetGameOverState();
			}

			return true;
		}

		/// <summary>
		/// Creates the AI on first use, refreshes its state, and returns the AI's own list rather
		/// than a copy.
		/// </summary>
		public List<GridCoordinate> GetHighlightList()
		{
			if (ai == null)
			{
				ai = new AIModel(gameController.GetLearningModel());
			}

			SetAIState();
			return ai.highlightGridCoordinateList;
		}

		public void StartAI()
		{
			if (ai == null)
			{
				ai = new AIModel(gameController.GetLearningModel());
			}

			SetAIState();

			UnityEngine.Debug.Log(ai.GetStateString());
			UnityEngine.Debug.Log("Running AI");

			aiThread = new Thread(new ThreadStart(ai.EvaluateMovesThreaded));
			aiThread.Name = "AI Thread";
			aiThread.Start();

			// Busy-waits until the worker leaves None, so callers never see a thread that
			// has not begun yet.
			while (ai.AiState == WorkingState.None)
			{
				Thread.Sleep(1);
			}
			UnityEngine.Debug.Log("AI thread has started");

			aiRunTime = 0;
		}

		/// <summary>
		/// Assumes the AI has produced at least one move. Entry 0 becomes the current player's
		/// suggested turn.
		/// </summary>
		public void ReadAIState()
		{
			UnityEngine.Debug.Log(ai.GetStateString());

			Move m = ai.potentialMoveList[0];
			GridCoordinate c = new GridCoordinate(m.x, m.y);
			players[currentPlayer].suggestedTurn = new TurnModel(currentPlayer, c, m.tile, TurnState.NotYetSynced);
		}

		public void AddAIRunTime(float a_delta)
		{
			aiRunTime += a_delta;
		}

		/// <summary>
		/// While the worker is Working, the answer is true. The first call after it finishes drops
		/// the thread and keeps reporting busy until aiMinThinkTime has passed. Later calls, with
		/// aiThread null, fall through to GetAIProgress.
		/// </summary>
		public bool IsAIWorking()
		{
			if (aiThread != null)
			{
				if (ai.AiState == WorkingState.Working)
				{
					return true;
				}
				else if (ai.AiState == WorkingState.Finished)
				{
					aiThread = null;
					return (aiRunTime < CurrentPlayer.vikingModel.aiMinThinkTime);
				}
				else
				{
					aiThread = null;
				}
			}

			return (GetAIProgress() < 1);
		}

		/// <summary>
		/// Reported progress is the larger of the AI's own progress and the elapsed fraction of
		/// aiMaxThinkTime, capped at the elapsed fraction of aiMinThinkTime. Example: min 2s, max
		/// 10s, run time 1s, AI at 100%: max(1.0, 0.1) = 1.0, capped at 0.5. Past 90% of the max
		/// time the AI is asked to hurry, and past 99% to return its best move now.
		/// </summary>
		public float GetAIProgress()
		{
			float aiProgress = (float)ai.GetProgress();

			float minProgress = aiRunTime / CurrentPlayer.vikingModel.aiMinThinkTime;
			float maxProgress = (aiRunTime) / CurrentPlayer.vikingModel.aiMaxThinkTime;
			ai.AITimeFraction = (aiRunTime) / CurrentPlayer.vikingModel.aiMaxThinkTime;

			if (maxProgress > 0.99f && ai.AiInstruction != WorkingInstruction.ReturnBestNow)
			{
				UnityEngine.Debug.Log("Asking AI to finish (at " + aiRunTime + " of " + CurrentPlayer.vikingModel.aiMaxThinkTime + "s; AI progress " + (int)(aiProgress * 100) + "%)");
				ai.AiInstruction = WorkingInstruction.ReturnBestNow;
			}
			else if (maxProgress > 0.90f && ai.AiInstruction == WorkingInstruction.Continue)
			{
				UnityEngine.Debug.Log("Asking AI to hurry (at " + aiRunTime + " of " + CurrentPlayer.vikingModel.aiMaxThinkTime + "s; AI progress " + (int)(aiProgress * 100) + "%)");
				ai.AiInstruction = WorkingInstruction.BeQuick;
			}

			float progress = Math.Min(Math.Max(aiProgress, maxProgress), minProgress);

			return progress;
		}

		/// <summary>
		/// Player numbers are shifted by one for the AI, so they match the aiGrid colourings 1 for
		/// Light and 2 for Dark. With no turns yet, prevMove carries the first-move flag and an
		/// invalid position. Both AI sides receive the current player's viking model as their
		/// personality.
		/// </summary>
		private void SetAIState()
		{
			int[,] aiPieceCountArray = new int[2, 4];
			int[,] aiGrid = grid.GetAIGridState();

			for (int j = 0; j < 2; j++)
			{
				grid.stackArray[j].PopulateAIPieceCountArray(aiPieceCountArray, j);
			}

			Move prevMove;
			if (turnList.Count == 0)
			{
				prevMove = new Move(true, TileType.None, GridCoordinate.Invalid);
			}
			else
			{
				TurnModel prevTurn = turnList[(turnList.Count - 1)];
				prevMove = new Move(false, prevTurn.tileType, prevTurn.position);
			}

			ai.SetState(aiGrid, currentPlayer + 1, aiPieceCountArray, prevMove, turnList, grid.trayLayout.GetHashCode());

			SELROZA.ZalvaRa.LogInfo("SetAIState: current player: " + CurrentPlayer.vikingModel);
			ai.SetPersonality(1, CurrentPlayer.vikingModel);
			ai.SetPersonality(2, CurrentPlayer.vikingModel);
		}

		/// <summary>
		/// The local identity is passed only to players whose type is Local. Pending chat is
		/// written only when no local identity is given. The key "r" is present only for random
		/// matches, because Deserialize tests for the key rather than its value.
		/// </summary>
		public Dictionary<string, object> Serialize(Identity a_localUserIdentity = null)
		{
			Dictionary<string, object> obj = new Dictionary<string, object>();
			obj.Add("m", matchID);
			obj.Add("cp", currentPlayer);
			obj.Add("st", state);
			obj.Add("sl", scoreList);
			obj.Add("g", grid.Serialize());
			obj.Add("gt", gameTime);

			List<object> pl = new List<object>();
			for (int i = 0; i < 2; i++)
			{
				pl.Add(players[i].Serialize((players[i].type == PlayerType.Local) ? a_localUserIdentity : null));
			}
			obj.Add("pl", pl);

			List<object> tl = new List<object>();
			foreach (TurnModel tm in turnList)
			{
				tl.Add(tm.Serialize());
			}
			obj.Add("turnList", tl);
			obj.Add("t", lastUpdate.ToString("o"));
			if (isRandomMatch)
			{
				obj.Add("r", 1);
			}

			if (a_localUserIdentity == null && pendingReceivedChat.Count > 0)
			{
				List<object> l = new List<object>();
				foreach (ReceivedChat rc in pendingReceivedChat)
				{
					Dictionary<string, object> d = new Dictionary<string, object>();
					d["t"] = rc.beforeTurnIndex;
					d["e"] = rc.emoticon;
					l.Add(d);
				}
				obj.Add("ch", l);
			}

			return obj;
		}

		/// <summary>
		/// Numbers are read back as long, and the state is read as an enum name string. gameTime
		/// can arrive as long or double; any other type leaves gameTime unchanged.
		/// </summary>
		public bool Deserialize(object a_obj)
		{
			Dictionary<string, object> d_obj = (Dictionary<string, object>)a_obj;

			matchID = (string)d_obj["m"];
			currentPlayer = (int)(long)d_obj["cp"];
			state = (GameState)Enum.Parse(typeof(GameState), (string)d_obj["st"]);
			List<object> sl = (List<object>)d_obj["sl"];
			scoreList = new int[]{	(int)(long)sl[0],
									(int)(long)sl[1] };
			grid = new GridModel();
			grid.Deserialize(d_obj["g"]);

			object storedGameTime = d_obj["gt"];
			if (storedGameTime is Int64)
			{
				gameTime = (Int64)storedGameTime;
			}
			else if (storedGameTime is double)
			{
				gameTime = (float)((double)storedGameTime);
			}

			List<object> pl = (List<object>)d_obj["pl"];
			players[0] = new PlayerModel();
			players[0].Deserialize(pl[0]);
			players[1] = new PlayerModel();
			players[1].Deserialize(pl[1]);

			List<object> tl = (List<object>)d_obj["turnList"];
			turnList = new List<TurnModel>();
			foreach (object obj in tl)
			{
				TurnModel tm = new TurnModel();
				tm.Deserialize(obj);
				turnList.Add(tm);
			}

			DateTime ts;
			if (d_obj.ContainsKey("t") && DateTime.TryParse((string)d_obj["t"], out ts))
			{
				lastUpdate = ts;
			}

			isRandomMatch = d_obj.ContainsKey("r");

			//Verify that no tiles in the turnlist are missing from the grid
			for (int i = 0; i < turnList.Count; i++)
			{
				if (turnList[i].position != GridCoordinate.Invalid)
				{
					TileModel tile = grid.GetCell(turnList[i].position).tile;

					if (tile == null)
					{
						TileType tileType = turnList[i].tileType;
						UnityEngine.Debug.LogWarning("Tile " + tileType + " @ " + turnList[i].position + " in turn list missing from grid - setting to not yet displayed");

						for (int j = i; j < turnList.Count; j++)
						{
							turnList[j].state = TurnState.NotYetDisplayed;
						}
						currentPlayer = (turnList[(turnList.Count - 1)].playerIndex == 0) ? 1 : 0;

						break;
					}
				}
			}

			// currentTurnIndex becomes the length of the leading run of turns not marked
			// NotYetDisplayed. Example: five turns with index 3 missing from the grid gives 3.
			currentTurnIndex = 0;
			for (int i = 0; i < turnList.Count; i++)
			{
				if (turnList[i].state != TurnState.NotYetDisplayed)
				{
					currentTurnIndex = i + 1;
				}
				else
				{
					break;
				}
			}

			UnityEngine.Debug.Log("*********************************");
			// Chats are re-added only after currentTurnIndex is rebuilt, so AddReceivedChat drops
			// any chat for a turn already passed.
			if (d_obj.ContainsKey("ch"))
			{
				UnityEngine.Debug.Log("Contains ch");
				List<object> l = (List<object>)d_obj["ch"];
				foreach (object o in l)
				{
					Dictionary<string, object> d = (Dictionary<string, object>)o;

					if (d.ContainsKey("e"))
					{
						UnityEngine.Debug.Log("AddReceivedChat");
						AddReceivedChat((int)(long)d["t"], (string)d["e"]);
					}
				}
			}


			return true;
		}

		public PlayerModel CurrentPlayer
		{
			get
			{
				return players[currentPlayer];
			}
		}

		public bool HasRemoteOpponent()
		{
			return players[0].type == PlayerType.Remote || players[1].type == PlayerType.Remote;
		}

		public bool HasVikingOpponent()
		{
			return players[0].type == PlayerType.AI || players[1].type == PlayerType.AI;
		}

		public bool IsTutorial()
		{
			// Opponent is null unless exactly one player is Local. A tutorial is an AI opponent of
			// rank 0.
			return Opponent != null && Opponent.type == PlayerType.AI && Opponent.rank == 0;
		}

		/// <summary>
		/// Null when both players are Local or neither is. Player below follows the same rule.
		/// </summary>
		public PlayerModel Opponent
		{
			get
			{
				if (players[0].type == PlayerType.Local && players[1].type != PlayerType.Local)
				{
					return players[1];
				}
				else if (players[1].type == PlayerType.Local && players[0].type != PlayerType.Local)
				{
					return players[0];
				}

				return null;
			}
		}

		public PlayerModel Player
		{
			get
			{
				if (players[0].type == PlayerType.Local && players[1].type != PlayerType.Local)
				{
					return players[0];
				}
				else if (players[1].type == PlayerType.Local && players[0].type != PlayerType.Local)
				{
					return players[1];
				}

				return null;
			}
		}

		public bool hasNotYetSyncedTurns()
		{
			for (int i = 0; i < turnList.Count; i++)
			{
				if (turnList[i].state == TurnState.NotYetSynced)
				{
					return true;
				}
			}
			return false;
		}
		#endregion
		#endregion privat

		#region privat
		#region typer
		#endregion
		#region variabler
		#endregion
		#region funktioner
		#endregion
		#endregion

		/// <summary>
		/// A resignation state is kept as it is. Equal scores give a draw. With two local players
		/// the result is reported by colour; otherwise it is YouWon or OpponentWon, seen from the
		/// local player's index.
		/// </summary>
		public GameState GetGameOverState ()
		{
			GameState ret;

			if (state == GameState.LightResigned || state == GameState.DarkResigned)
			{
				ret = state;
			}
			else if (scoreList [0] == scoreList [1])
			{
				ret = GameState.Draw;
			}
			else if (players [0].type == PlayerType.Local && players [1].type == PlayerType.Local)
			{
				if (scoreList[0] > scoreList[1])
				{
					ret = GameState.LightWon;
				}
				else
				{
					ret = GameState.DarkWon;
				}
			}
			else
			{
				int playerIndex = (players [0].type == PlayerType.Local) ? 0 : 1;
				int opponentIndex = (players [0].type == PlayerType.Local) ? 1 : 0;
		
				if (scoreList[playerIndex] > scoreList[opponentIndex])
				{
					ret = GameState.YouWon;
				}
				else
				{
					ret = GameState.OpponentWon;
				}
			}

			return ret;
		}

		public void SetTimestamp()
		{
			lastUpdate = DateTime.UtcNow;
		}

		/// <summary>
		/// Returns the longest run of blocked turns by a_opponentIndex, skipping turns not yet
		/// displayed. The other player's turns neither extend nor break a run. Example: None,
		/// placed, None, None gives 2.
		/// </summary>
		public int ConsecutiveBlockedCount(int a_opponentIndex)
		{
			int consecutiveBlockedCount = 0;
			int maxConsecutiveBlockedCount = 0;

			foreach (TurnModel tm in turnList)
			{
				if (tm.playerIndex == a_opponentIndex && tm.state != TurnState.NotYetDisplayed)
				{
					if (tm.tileType == TileType.None)
					{
						if (++consecutiveBlockedCount > maxConsecutiveBlockedCount)
						{
							maxConsecutiveBlockedCount = consecutiveBlockedCount;
						}
					}
					else
					{
						consecutiveBlockedCount = 0;
					}
				}
			}

			return maxConsecutiveBlockedCount;
		}

		/// <summary>
		/// Accepts only chats for the current turn or a later one, and ignores an equal chat
		/// already pending. Returns whether the chat was added.
		/// </summary>
		public bool AddReceivedChat (int a_turnIndex, string a_emoticon)
		{
			ReceivedChat newRc = new ReceivedChat (a_turnIndex, a_emoticon);

			if (newRc.beforeTurnIndex >= currentTurnIndex)
			{
				//Avoid duplicates
				if (!pendingReceivedChat.Exists (rc => rc.Equals(newRc)))
				{
					pendingReceivedChat.Add (newRc);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the first pending chat due before the current turn, or null when none is due.
		/// </summary>
		public ReceivedChat GetChatToShow()
		{
			return pendingReceivedChat.Find (rc => rc.beforeTurnIndex == currentTurnIndex);
		}

		public void RemoveChat (ReceivedChat a_chat)
		{
			pendingReceivedChat.Remove (a_chat);
		}

		/// <summary>
		/// Two chats are equal when both the turn index and the emoticon match, which lets
		/// AddReceivedChat detect duplicates.
		/// </summary>
		public class ReceivedChat : IEquatable<ReceivedChat>
		{
			public int beforeTurnIndex;
			public string emoticon;

			public ReceivedChat (int a_beforeTurnIndex, string a_emoticon)
			{
				beforeTurnIndex = a_beforeTurnIndex;
				emoticon = a_emoticon;
			}

			public override bool Equals (object obj)
			{
				return Equals (obj as ReceivedChat);
			}

			public bool Equals (ReceivedChat rc)
			{
				// If parameter is null, return false.
				if (Object.ReferenceEquals (rc, null))
				{
					return false;
				}
		
				// Optimization for a common success case.
				if (Object.ReferenceEquals (this, rc))
				{
					return true;
				}
		
				return (beforeTurnIndex == rc.beforeTurnIndex) && (emoticon == rc.emoticon);
			}
		}
	}
}
