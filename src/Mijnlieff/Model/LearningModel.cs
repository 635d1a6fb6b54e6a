/*
 * Keeps a record of finished AI games and uses it to score how promising a move sequence looks.
 * Games come from two lists. prepopGames is filled from LearningDump by the constructor and is not
 * trimmed or serialized. storedGames grows through AddNewCompletedGameStoredGame, is capped by
 * dropping its oldest entry, and is the list Serialize and Deserialize work on.
 * GetHeuristicModifier turns the current turns into ushort hashes and weighs each matching game in
 * both lists by its win margin. The static coroutines post games to a server, and a successful
 * post marks the posted games as saved and sets the shared hasChanged flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SELROZA;

namespace Mijnlieff.Model
{
    public class LearningModel
    {
        List<StoredGame> storedGames;
        List<StoredGame> prepopGames;
        /// <summary>
        /// Static, so one flag is shared by every instance. The constructor resets it and the push
        /// coroutines set it after a successful post.
        /// </summary>
        public static bool hasChanged;

        public LearningModel()
        {
            storedGames = new List<StoredGame>();
            prepopGames = new List<StoredGame>();
            hasChanged = false;
            PrePopulate();
        }

        /// <summary>
        /// Each dump entry is marked as already saved and dated yesterday, so
        /// WebPushAllRemainingGames would not send it.
        /// </summary>
        public void PrePopulate()
        {
            ZalvaRa.Log (" LearningModel : Calling PrePopulate! ");
            foreach (GameDump gameDump in LearningDump.gameDumpList)
            {
                StoredGame store = new StoredGame (gameDump.rank, gameDump.light, gameDump.winMargin, gameDump.boardHash, gameDump.turnList);
                store.m_savedToServer = true;
                store.m_timestamp = DateTime.Today.AddDays(-1);
                prepopGames.Add (store);
            }
            ZalvaRa.Log (" LearningModel : " + LearningDump.gameDumpList.Count + " games loaded. Urp.");

        }

        /// <summary>
        /// A rank of 0 returns early and records nothing. Turns are stored as GetTurnHash values,
        /// the same encoding GetHeuristicModifier builds to match against.
        /// </summary>
        public void AddNewCompletedGameStoredGame(MonoBehaviour a_behaviour, string a_playerName, string a_vikingShortID, int a_vikingRank, bool a_vikingLight, int a_winMargin, int a_boardLayout, List<TurnModel> a_turnModelList)
        {
            if (a_vikingRank == 0)
            {
                return;
            }

            int turnCount = a_turnModelList.Count;
            ushort[] turnList = new ushort[turnCount];
            for (int i = 0; i < turnCount; i++)
            {
                turnList[i]=a_turnModelList[i].GetTurnHash();
            }

            StoredGame storedGame = new StoredGame(a_vikingRank, a_vikingLight, a_winMargin, a_boardLayout, turnList);
            storedGames.Add (storedGame);

            // Trim the oldest games
            int maximumStoredGames = 1000;
            // Once the list passes 1000 entries, one game is removed. Only a timestamp strictly
            // before UtcNow can be chosen, and among equally old games the first index wins.
            if (storedGames.Count > maximumStoredGames)
            {
                int indexToRemove = -1;
                DateTime oldestTimestamp = DateTime.UtcNow;
                for (int i=0; i<storedGames.Count; i++)
                {
                    if (storedGames[i].m_timestamp<oldestTimestamp)
                    {
                        indexToRemove = i;
                        oldestTimestamp = storedGames[i].m_timestamp;
                    }
                }
                if (indexToRemove>-1)
                {
                    storedGames.RemoveAt(indexToRemove);
                }
            }
        }

        /// <summary>
        /// Returns (advantage − disadvantage) / (matches + 1). The +1 makes the result 0 when
        /// nothing matches and damps it when few games match. Each match is weighted by its
        /// confidence, the current turn count divided by that game's length, so a longer matched
        /// prefix counts more.
        /// </summary>
        public float GetHeuristicModifier(int a_vikingRank, bool a_vikingLight, int a_boardLayout, List<TurnModel> a_turnModelList)
        {
            int turnCount = a_turnModelList.Count;
            ushort[] turnList = new ushort[turnCount];
            for (int i = 0; i < turnCount; i++)
            {
                turnList[i]=a_turnModelList[i].GetTurnHash();
            }

            float scoreAdvantage = 0f;

            float scoreDisadvantage = 0f;

            float occurrences = 0f;

            int winMargin;

            foreach (StoredGame game in storedGames)
            {
                // Filter to games played with a nearly-as-good player or better
                if (game.m_vikingRank<=a_vikingRank)
                {
                    // Filter to games with the same configuration
                    bool invertColours = false;
                    // When IsMatchingGame reports invertColours, the stored margin is negated
                    // before weighing, so both orientations feed the same totals.
                    if (game.IsMatchingGame(a_boardLayout, a_vikingLight, turnList, out invertColours))
                    {
                        occurrences += 1f;

                        if (invertColours)
                        {
                            winMargin = -game.m_winMargin;
                        }
                        else
                        {
                            winMargin = game.m_winMargin;
                        }

                        int previouslyPlayedTurns = game.m_turnList.Length;
                        // Example: 4 turns played, matched against a stored 16-turn game, gives
                        // confidence 0.25. A win by 3 then adds 0.25 + 3 × 0.25 / 16 = 0.296875 to
                        // the advantage. If that is the only match, the result is 0.296875 / 2 ≈
                        // 0.148.
                        float confidence = (float)turnCount/(float)previouslyPlayedTurns;

                        if (winMargin>0)
                        {
                            scoreAdvantage+=confidence;
                            if (winMargin>1)
                            {
                                scoreAdvantage+=winMargin*confidence*1f/16f;
                            }
                        }
                        // A loss by 3 at confidence 0.25 adds 0.25 to the disadvantage and
                        // −0.09375 to the advantage. As the only match, that gives (−0.09375 −
                        // 0.25) / 2 ≈ −0.172.
                        if (winMargin<0)
                        {
                            scoreDisadvantage+=confidence;
                            if (winMargin<-1)
                            {
                                // Penalise more for landslides (not, although this seems non-intuitive, as it then models "advantage"=="opportunity", rather than "advantage"=="better solution found")
                                scoreAdvantage+=winMargin*confidence*1f/8f;
                            }
                        }
                        // A draw counts against the sequence at one eighth of its confidence, so
                        // 0.25 contributes 0.03125.
                        if (winMargin==0)
                        {
                            scoreDisadvantage+=confidence*1f/8f;
                        }
                    }
                }
            }

            // Prepopulated games
            foreach (StoredGame game in prepopGames)
            {
                // Filter to games played with a nearly-as-good player or better
                if (game.m_vikingRank<=a_vikingRank)
                {
                    // Filter to games with the same configuration
                    bool invertColours = false;
                    // Uses the same weighting as the loop above, so a prepopulated game and a
                    // recorded game count equally per match.
                    if (game.IsMatchingGame(a_boardLayout, a_vikingLight, turnList, out invertColours))
                    {
                        occurrences += 1f;

                        if (invertColours)
                        {
                            winMargin = -game.m_winMargin;
                        }
                        else
                        {
                            winMargin = game.m_winMargin;
                        }

                        int previouslyPlayedTurns = game.m_turnList.Length;
                        float confidence = (float)turnCount/(float)previouslyPlayedTurns;

                        if (winMargin>0)
                        {
                            scoreAdvantage+=confidence;
                            if (winMargin>1)
                            {
                                scoreAdvantage+=winMargin*confidence*1f/16f;
                            }
                        }
                        if (winMargin<0)
                        {
                            scoreDisadvantage+=confidence;
                            if (winMargin<-1)
                            {
                                // Penalise more for landslides (not, although this seems non-intuitive, as it then models "advantage"=="opportunity", rather than "advantage"=="better solution found")
                                scoreAdvantage+=winMargin*confidence*1f/8f;
                            }
                        }
                        if (winMargin==0)
                        {
                            scoreDisadvantage+=confidence*1f/8f;
                        }
                    }
                }
            }

            // Determine the overall optimism (or otherwise) of this configuration:
            float heuristic = (scoreAdvantage/(occurrences+1f))-(scoreDisadvantage/(occurrences+1f));
          
            return heuristic;
        }

        /// <summary>
        /// Only storedGames is written; the prepopulated list is rebuilt from LearningDump when the
        /// model is constructed.
        /// </summary>
        public object Serialize()
        {
            List<object> storedGamesObj = new List<object> ();
            foreach (StoredGame game in storedGames)
            {
                storedGamesObj.Add (game.Serialize ());
            }

            return storedGamesObj;
        }

        /// <summary>
        /// Replaces storedGames outright and leaves prepopGames as it is.
        /// </summary>
        public bool Deserialize(object a_obj)
        {
            List<object> storedGamesObj = (List<object>)a_obj;
            storedGames = new List<StoredGame> ();
            foreach (object gameObj in storedGamesObj)
            {
                StoredGame game = new StoredGame ();
                game.Deserialize (gameObj);
                storedGames.Add (game);
            }

            return true;
        }


        /// <summary>
        /// Runs as a coroutine, and the yield waits for the request to finish. It posts one game
        /// under field index 0. On success the game is flagged as saved and hasChanged is set; on
        /// error only a log line is written.
        /// </summary>
        public static IEnumerator WebPushStoredGame(string a_playerName, StoredGame storedGame)
        {
            string storedGameSerialized = MiniJSON.Json.Serialize (storedGame.Serialize());

            Debug.Log ("About to post '" + storedGameSerialized + "'");

            WWWForm form = new WWWForm ();
            form.AddField ("playername", a_playerName);
            form.AddField ("storedgame[0]", storedGameSerialized);

            WWW webPush = new WWW ("http://devserver.example/mijnlieff/storegame.php", form);
            yield return webPush;

            if (webPush.error == null)
            {
                Debug.Log ("webPush returned: '" + webPush.text + "'");
                storedGame.m_savedToServer = true;
                hasChanged = true;
            }
            else
            {
                Debug.Log ("webPush got error  '" + webPush.error + "'");
            }
        }


        /// <summary>
        /// Collects each game not yet saved into one form. The fields are numbered storedgame[1],
        /// storedgame[2] and so on, because gameCount is incremented before use. With nothing to
        /// send, it logs and ends without making a request.
        /// </summary>
        public static IEnumerator WebPushAllRemainingGames(string a_playerName, List<StoredGame> a_StoredGames)
        {
            Debug.Log ("About to post multi games: ");

            WWWForm form = new WWWForm ();
            form.AddField ("playername", a_playerName);

            int gameCount = 0;
            List<StoredGame> sentGames = new List<StoredGame> ();
            foreach (StoredGame storedGame in a_StoredGames)
            {
                if (storedGame.m_savedToServer==false)
                {
                    gameCount++;
                    sentGames.Add (storedGame);
                    string storedGameSerialized = MiniJSON.Json.Serialize (storedGame.Serialize());
                    form.AddField ("storedgame["+gameCount+"]", storedGameSerialized);
                }
            }

            // Only the games put in the form are marked sent afterwards; games added while the
            // request is in flight wait for the next push.
            if (gameCount>0)
            {
                WWW webPush = new WWW ("http://gameserver.example/mijnlieff/storegame.php", form);
                yield return webPush;

                // On error no game is marked as saved, so the same games are collected again on
                // the next call.
                if (webPush.error == null)
                {
                    Debug.Log ("webPush returned: '" + webPush.text + "'");
                    foreach (StoredGame storedGame in sentGames)
                    {
                        if (storedGame.m_savedToServer==false)
                        {
                            storedGame.m_savedToServer = true;
                        }
                    }
                    if (gameCount>0)
                    {
                        hasChanged = true;
                    }
                }
                else
                {
                    Debug.Log ("webPush got error  '" + webPush.error + "'");
                }
            }
            else
            {
                Debug.Log(" - No games to save.");
                yield break;
            }
        }

    }

}
