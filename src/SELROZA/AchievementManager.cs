/*
 * Tracks the player's achievement progress and per-opponent board win counts, and shows a
 * notification when a counter update unlocks an achievement. The constructor loads achievement
 * definitions from Exoset's root and builds the board stats, so it must run before any lookup or
 * Deserialize call. Game code feeds results in through CompletedGame, IncLineAchievements and the
 * award and increment methods, which find achievements by name and only log unknown names. Unlocks
 * and view changes raise hasChanged until ClearHasChanged is called. Serialize and Deserialize
 * move progress and board stats to and from nested string-keyed dictionaries.
 */
using UnityEngine;
using System.Collections.Generic;
using Mijnlieff.Model;


namespace SELROZA {
	public class AchievementManager {
		public List<SELROZA.Achievement> achievementList;
		public List<AchievementBoardStat> boardStatsList;
		GameController gameController;


		public AchievementManager () {

			// Requires a scene object named "GameController" carrying a GameController component;
			// the reference is kept for notifications, player rank and statistics.
			gameController = GameObject.Find("GameController").GetComponent<GameController>();

			/*
				Deserialisation of the achievement list
			*/
			achievementList = new List<SELROZA.Achievement>();
			Dictionary<string, System.Object> root = Exoset.GetRoot();
			List<System.Object> achievements = (List<System.Object>) root["Achievements"];

		    Debug.Log( achievements.Count + " Achievements found in Exoset");

		    int index=0;

		    // Each entry must hold a bool "hidden" and a boxed long "requires", or the casts
		    // throw; a missing "gcid" falls back to the id.
		    foreach (Dictionary<string, System.Object> achievement in achievements) {

		        System.String id = achievement["id"] as System.String;
				System.String gcid = achievement["gcid"] as System.String;
				bool hidden = (bool) achievement["hidden"];
		        if ( gcid == null ) {
		        	gcid = id;
		        }

		        long required = (long) achievement["requires"];

				// The running index records load order and is the tie-break used by
				// CompareByPercentage.
				achievementList.Add( new Achievement( index++, id, gcid, (int)required, hidden));
		    }


		    // Initialise our list of statistics for each board layout
		    boardStatsList = new List<AchievementBoardStat>();
			// Creates one stat entry per name in VikingModel.vikingList, so GetBoardStat only
			// finds names present in that list; the tutorial's Ulfrik shares the rank-7 one.
			foreach (VikingModel viking in VikingModel.vikingList ) {
				string boardName = viking.identity.name;
				if ( GetBoardStat(boardName) == null )
					boardStatsList.Add(new AchievementBoardStat(boardName));
			}

		    Debug.Log("AchievementManager : READY");
		}




		public bool hasChanged { get; private set; }


		void Update () {
		}

		
		/// <summary>
		/// An a_achieved of -1 adds one to the counter; any other value is passed to SetAchieved as
		/// an absolute progress value, as CompletedGame does with board and friend counts.
		/// </summary>
		public void AwardAchievement(string a_name, int a_achieved=-1 ) {
			Achievement achievement = achievementList.Find(ach => ach.name.Equals(a_name) );
			if ( achievement != null ) {
				bool achievementUnlocked = false;
				if ( a_achieved == -1 ) {
					achievementUnlocked = achievement.IncCounter(1);
				} else {
					achievementUnlocked = achievement.SetAchieved(a_achieved);
				}

				// Only a true return from the counter update shows the notification: the localized
				// template has "#A" replaced by the achievement's localized name, and the icon key
				// is "achievement-<name>-icon".
				if ( achievementUnlocked ) {
					achievement.announced = true;
					hasChanged = true;
					string strYouUnlocked = Localization.Localize("Achievement_Notification");
					strYouUnlocked = strYouUnlocked.Replace("#A", achievement.GetLocalizedName());
					gameController.notificationPanel.DisplayAchievementNotification(strYouUnlocked, "achievement-"+achievement.name+"-icon" );
				}
			} else {
				Debug.Log("Achievement does not exist : "+a_name );
			}
		}


		/// <summary>
		/// Same unlock handling as AwardAchievement, but always adds a_value to the counter.
		/// </summary>
		public void IncAchievement(string a_name, int a_value=1 ) {
			Achievement achievement = achievementList.Find(ach => ach.name.Equals(a_name) );
			if ( achievement != null ) {
				bool achievementUnlocked = achievement.IncCounter(a_value);

				if ( achievementUnlocked ) {
					achievement.announced = true;
					hasChanged = true;
					string strYouUnlocked = Localization.Localize("Achievement_Notification");
					strYouUnlocked = strYouUnlocked.Replace("#A", achievement.GetLocalizedName());
					gameController.notificationPanel.DisplayAchievementNotification(strYouUnlocked, "achievement-"+achievement.name+"-icon" );
				}
			} else {
				Debug.Log("Achievement does not exist : "+a_name );
			}
		}


		/// <summary>
		/// Both line counters get the full value; a single call with 4 or more lines also adds one
		/// to FourScore, so 5 lines adds 5 to each line counter and 1 to FourScore.
		/// </summary>
		public void IncLineAchievements(int a_value) {

			if ( a_value > 0 ) {
				IncAchievement("Lines100",a_value);
				IncAchievement("Lines1000",a_value);
				if ( a_value >= 4 ) {
					AwardAchievement("FourScore");
				} 
			}
		}


		public void ResetAchievement(string a_name) {
			Achievement achievement = achievementList.Find(ach => ach.name.Equals(a_name) );
			if ( achievement != null ) {
				// An achievement that is already unlocked keeps its progress; only an unfinished
				// counter goes back to its start.
				if ( !achievement.Unlocked()) {   
					achievement.ResetCounter();
					SubmitGameCenterAchievement(achievement);
				}
			} else {
				Debug.Log("Achievement does not exist : "+a_name );
			}
		}

		public void SortAchievements() {
			
			LogAchievementList("pre-Sort");

			// Orders by percentage awarded, highest first, then by load index.
			achievementList.Sort( CompareByPercentage );

			LogAchievementList("post-Sort");
		}


		public Achievement GetAchievement(string a_name) {

			return achievementList.Find(ach => ach.name.Equals(a_name) );
		}


		public bool hasUnlockedAchievement(string a_name) {
			Achievement a = GetAchievement(a_name);
			return a.Unlocked();
		}


		Achievement GetAchievementByGameCenterID(string a_gcid) {

			return achievementList.Find(ach => ach.gcid.Equals(a_gcid) );
		}


		void LogAchievementList(string a_prefix) {

			string dbgString = a_prefix+" Achievement Order : ";
			foreach ( Achievement achievement in achievementList ) {

				dbgString+= achievement.name +"("+ achievement.PercentageAwarded()+")|";
			}
			Debug.Log(dbgString);
		}


		/// <summary>
		/// Comparison for List.Sort: e.g. C at 80% comes first, then B (50%, index 1) before A
		/// (50%, index 3).
		/// </summary>
		static int CompareByPercentage(Achievement itemA, Achievement itemB) {
			
			int percentA = itemA.PercentageAwarded();
			int percentB = itemB.PercentageAwarded();

			int indexA = itemA.index;
			int indexB = itemB.index;

			if ( percentA != percentB ) {
				return percentB.CompareTo(percentA);
			}

			return indexA.CompareTo(indexB);
		}


		public int GetNotViewedCount() {
			int count=0;
			foreach (Achievement achievement in achievementList ) {
				if ( achievement.Unlocked() && !achievement.viewed ) { 
					count++;
				}
			}
			return count;
		}


		/// <summary>
		/// Raises hasChanged even when no achievement needed updating.
		/// </summary>
		public void SetAllViewed() {
			foreach (Achievement achievement in achievementList ) {
				if ( achievement.Unlocked() && !achievement.viewed ) {
					achievement.viewed = true;
				}
			}
			hasChanged = true;
		}


		public AchievementBoardStat GetBoardStat(string a_name) {
			return boardStatsList.Find(stat => stat.name.Equals(a_name) );
		}

		/*
		  Evaluates which achievements were earned given the completing of the game

		  This method assumes a lot of the basics of the game. Not a normal pattern for the MVC model,
		  but in this case, I think it's better to put everything together in one place because of the number of 
		  corner cases and assumptions.
		*/
		public void CompletedGame(GameModel a_game) {
			// The local player's result is read from gameState, and the opponent decides which
			// branch applies.
			PlayerModel opPlayer = a_game.Opponent;
			GameState gameState = a_game.GetGameOverState();
			float gameTime = a_game.GetGameTime();

			// The tray layout's hash is passed to the board stat to tell layouts apart.
			int boardHash = a_game.grid.trayLayout.GetHashCode();

			// Common
			AwardAchievement("Games100");

			// Cases
			if ( opPlayer == null ) {  
				return;   // No remote setup completed. Not even a full register

			} else if ( opPlayer.type == PlayerType.AI ) { 
					
				// Rank 0 is the tutorial opponent; its games add only the tutorial count and never
				// reach the win or loss handling.
				if ( opPlayer.rank == 0 ) {
					AwardAchievement("Tutorial");

				} else if ( gameState == GameState.YouWon ) {
					int vikingRank = opPlayer.vikingModel.identity.rank;

					// Easy, Med and Tough
					AchievementBoardStat boardStat = GetBoardStat(opPlayer.vikingModel.identity.name);
					// The colours are crossed: beating a Dark opponent counts as a win as Light
					// for the local player.
					if ( opPlayer.tileColour == TileColour.Dark )
						boardStat.incLightWins(boardHash);
					else 
						boardStat.incDarkWins(boardHash);

					// Ranks 1–4, 5–8 and 9–12 map to the easy, medium and tough awards; other
					// ranks get none, and the quick-win extras need gameTime below 60, or below
					// 120 for tough.
					if ( vikingRank >= 1 && vikingRank <= 4 ) {

						AwardAchievement("EasyWin");
						if ( gameTime < 60 ) {
							AwardAchievement("EasyWinMin");
						}

					} else if ( vikingRank >= 5 && vikingRank <= 8 ) {

						AwardAchievement("MedWin");
						if ( gameTime < 60 ) {
							AwardAchievement("MedWinMin");
						}

					} else if ( vikingRank >= 9 && vikingRank <= 12 ) {

						AwardAchievement("ToughWin");
						if ( gameTime < 120 ) {
							AwardAchievement("ToughWin2Min");
						}
					}

					if ( opPlayer.name.Equals("Olaf") ) {

						AwardAchievement("NamedChallengeOlaf");

					} else if ( opPlayer.name.Equals("Ingrid") ) {

						// Only the size of the gap matters: scores 10 and 6 give 4, scores 5 and 8
						// give -3, and both award.
						int margin = a_game.scoreList[0] - a_game.scoreList[1];  // We'll assume local player is first in list

						if ( margin >= 3 || margin <= -3 ){
							AwardAchievement("NamedChallengeIngrid");
						}

					} else if ( opPlayer.name.Equals("Ragnar") ) {

						AwardAchievement("NamedChallengeRagnar",boardStat.boardsWithWinOfEitherColour()); 
		
					} else if ( opPlayer.name.Equals("Ulfrik") ) {

						// Counts how many colours have at least one win against this opponent, so
						// the value passed is 0, 1 or 2.
						int boardsWithColourCount = 0;
						if ( boardStat.gamesWonAsLight() > 0 ) {
							boardsWithColourCount++;
						}
						if ( boardStat.gamesWonAsDark() > 0 ) {
							boardsWithColourCount++;
						}

						AwardAchievement("NamedChallengeUlfrik",boardsWithColourCount);

					} else if ( opPlayer.name.Equals("Astrid") ) {

						AwardAchievement("NamedChallengeAstrid",boardStat.boardsWithWinOfAColour()); 
					}


				} else { // Local play didn't win
					
					// After a loss this named challenge's counter is reset unless it is already
					// unlocked.
					if ( opPlayer.name.Equals("Olaf") ) {

						ResetAchievement("NamedChallengeOlaf");
					} 
				} // Losing case
				
			} else if ( opPlayer.type == PlayerType.Remote ) { 
				//... Remote / Multiplayer game

				if ( a_game.isRandomMatch ) {
					// Both random-play counters move by one for every random match, won or lost.
					AwardAchievement("RandPlay");
					AwardAchievement("RandPlay10");
				} else { // Friend game
					AwardAchievement("FriendPlay10");
				}

				if ( gameState == GameState.YouWon ) { // Local win

					// Remote...
					if ( a_game.isRandomMatch ) { 
						AwardAchievement("RandWin");
					} else {	// Friend
						AwardAchievement("FriendWin");
					}

					// Rank...
					if ( gameController.localPlayer.rank == 13 && !hasUnlockedAchievement("Master") ) {
						if ( opPlayer.rank >= 13 ) { // Anyone of rank 13 or over will do
							AwardAchievement("Master");
							gameController.SetPlayerRank(14);   // Overwriting the rank here, rather than allow the game to do it
						}

					} else if ( gameController.localPlayer.rank >= 14 && !hasUnlockedAchievement("GrandMaster") ) { 
						if ( opPlayer.rank >= 15 ) {   // Only rank 15 players will do!
							AwardAchievement("GrandMaster");
							gameController.SetPlayerRank(15);   // Overwriting the rank here, rather than allow the game to do it
						}
					}

					// Published - Random Play + Non-Square...
					if ( a_game.isRandomMatch && !a_game.grid.isSquare() ) {
						AwardAchievement("RandPlayNonSquare");
					}
				}

				// Friend Diff :
				int friendsPlayedAgainst = 0;
				// Each pair of a remote statistics entry and a friend with the same pseudo adds
				// one. The total is passed to both awards as an absolute value.
				foreach (KeyValuePair<Identity,Statistics> keyValue in gameController.statisticsModel ) {
					if ( keyValue.Key.type == PlayerType.Remote ) {
						// Has been played against - check if is a friend
						foreach ( Identity friendsIdent in gameController.cloudClient.friendSet ) {
							if ( friendsIdent.pseudo == keyValue.Key.pseudo ) {
								friendsPlayedAgainst++;
							}
						}
					}
				}
				AwardAchievement("FriendDiff3",friendsPlayedAgainst);
				AwardAchievement("FriendDiff7",friendsPlayedAgainst);
			}
		}


		/// <summary>
		/// Only achievements with achieved above zero are written, as {v, an, ac}. Each board stat
		/// is written under "boardStat" plus its name, with win counts stored as strings under l0,
		/// d0, l1, d1 and so on.
		/// </summary>
		public object Serialize() {
			System.String boardStatLine = "boardStat";

			Dictionary<string, object> obj = new Dictionary<string, object>();
			foreach (Achievement achievement in achievementList ) {
				if ( achievement.achieved > 0 ) {

					Dictionary<string, object> attobj = new Dictionary<string, object>();
					attobj["v"] = achievement.viewed?1:0;
					attobj["an"] = achievement.announced?1:0;
					attobj["ac"] = achievement.achieved;
					obj[achievement.name] = attobj;
				}
			}

			foreach (AchievementBoardStat boardStat in boardStatsList ) {
				Dictionary<string, object> attobj = new Dictionary<string, object>();
				for (int i=0; i< boardStat.winsAsLight.Length; i++ ) {
					attobj["l" + i] = boardStat.winsAsLight[i].ToString();
					attobj["d" + i] = boardStat.winsAsDark[i].ToString();
				}
				obj[boardStatLine + boardStat.name] = attobj;
			}

			return obj;
		}


		public bool Deserialize( System.Object a_obj) {
			System.String boardStatLine = "boardStat";

			Dictionary<string, object> objDict = (Dictionary<string, object>)a_obj;
			foreach (KeyValuePair<string, System.Object> keyValue in objDict ) {
				Dictionary<string, object> attobj = (Dictionary<string, object>) keyValue.Value;

			    // Keys are matched to board stats by the "boardStat" prefix; the rest of the key
			    // is the board name.
			    if ( keyValue.Key.StartsWith(boardStatLine) ) {  
					string boardName = keyValue.Key.Remove(0,boardStatLine.Length);

					AchievementBoardStat boardStat = GetBoardStat(boardName);
					if ( boardStat != null ) {
						for (int i=0; i< boardStat.winsAsLight.Length; i++ ) {
							// Convert.ToInt32 accepts the string values that Serialize writes as
							// well as numbers.
							boardStat.winsAsLight[i] = System.Convert.ToInt32(attobj["l" + i]);
							boardStat.winsAsDark[i] = System.Convert.ToInt32(attobj["d" + i]);
						}
					}
				} else {

					// Unknown names are skipped. Achievements missing from the input keep their
					// current in-memory values, and the casts require the values to be boxed
					// longs.
					Achievement achievement = GetAchievement(keyValue.Key);
					if ( achievement != null ) {
						achievement.viewed = (long) attobj["v"] == 1;
						achievement.announced = (long) attobj["an"] == 1;
						achievement.achieved = (int) (long) attobj["ac"];
					}
				}
			}

			return true;
		}


		public void ClearHasChanged() {

			hasChanged = false;
		}


		/// <summary>
		/// Works only in debug builds. It picks the first achievement in current list order whose
		/// counter is still zero and adds its full requirement, then stops after that one; partly
		/// progressed achievements are passed over.
		/// </summary>
		public bool DebugAwardAchievement() {
			if ( UnityEngine.Debug.isDebugBuild) {
				// Find one that isn't Unlocked and award it
				foreach (Achievement achievement in achievementList ) {
					if ( achievement.achieved==0 ) { 
						IncAchievement(achievement.name,achievement.required);
						return true;
					}
				}
			}

			return false;
		}


		public bool SubmitGameCenterAchievement(Achievement a_achievement) {
			return false;
		}


		public bool LoadGameCenterAchievements() {
			return false;
		}
	}


}
