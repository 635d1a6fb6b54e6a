/*
 * Keeps win, draw and loss counts and a best result for each opponent. Statistics holds the raw
 * score pairs and updates its totals as each result is added; Summarise recomputes those totals
 * from the list. StatisticsModel maps each opponent Identity to its Statistics. It saves the pairs
 * as a digit string, which Deserialize replays through AddResult.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Mijnlieff.Model
{
    public class Statistics
    {
        /// <summary>
        /// Each entry is {player score, opponent score}.
        /// </summary>
        public List<int[]> resultList = new List<int[]>();

        public Statistics()
            : base()
        {
        }

        public int wins { get; private set; }

        public int draws { get; private set; }

        public int losses { get; private set; }

        public int[] bestResult { get; private set; }

        /// <summary>
        /// Recounts from resultList and overwrites the totals, so afterwards they agree with the
        /// list whatever AddResult counted before.
        /// </summary>
        public void Summarise()
        {
            int wins = 0;
            int draws = 0;
            int losses = 0;
            int[] bestResult = null;

            foreach (int[] result in this.resultList)
            {
                if (result[0] > result[1])
                {
                    ++wins;
                }
                else if (result[0] < result[1])
                {
                    ++losses;
                }
                else
                {
                    ++draws;
                }

                // The best result is the widest margin, with ties going to the higher own score.
                // For example, {5,3} beats {4,2}, even though both have a margin of 2.
                if ((bestResult == null) ||
                   (result[0] - result[1] > bestResult[0] - bestResult[1]) ||
                   ((result[0] - result[1] == bestResult[0] - bestResult[1]) && (result[0] > bestResult[0])))
                {
                    bestResult = result;
                }
            }

            this.wins = wins;
            this.draws = draws;
            this.losses = losses;
            this.bestResult = bestResult;
        }

        public void AddResult(int a_playerScore, int a_opponentScore)
        {
            int[] result = new int[] { a_playerScore, a_opponentScore };
            this.resultList.Add(result);
            if (a_playerScore > a_opponentScore)
            {
                ++wins;
            }
            else if (a_playerScore < a_opponentScore)
            {
                ++losses;
            }
            else
            {
                ++draws;
            }
            if ((this.bestResult == null) ||
                (result[0] - result[1] > this.bestResult[0] - this.bestResult[1]) ||
                ((result[0] - result[1] == this.bestResult[0] - this.bestResult[1]) && (result[0] > this.bestResult[0])))
            {
                this.bestResult = result;
            }
        }
    }

    public class StatisticsModel : Dictionary<Identity, Statistics>
    {
        public StatisticsModel()
            : base()
        {
        }

        public void AddResult(GameModel game)
        {
            PlayerModel player = game.Player;
            PlayerModel opponent = game.Opponent;
            // A game that lacks either player is not recorded.
            if ((player == null) || (opponent == null))
            {
                return;
            }
            // The local player's score is at index 0 if players[0] is Local and at index 1
            // otherwise. For example, with players[0] an AI and scoreList {3,5}, the method
            // records 5 against 3, a win.
            int playerScore = game.scoreList[(game.players[0].type == PlayerType.Local) ? 0 : 1];
            int opponentScore = game.scoreList[(game.players[0].type == PlayerType.Local) ? 1 : 0];
            Statistics statsForOpponent;
            if (!this.TryGetValue(opponent, out statsForOpponent))
            {
                statsForOpponent = new Statistics();
                this.Add(opponent, statsForOpponent);
            }
            statsForOpponent.AddResult(playerScore, opponentScore);
        }

        public object Serialize()
        {
            List<object> list = new List<object>();
            foreach (KeyValuePair<Identity, Statistics> pair in this)
            {
                System.Text.StringBuilder resultString = new System.Text.StringBuilder();
                foreach (int[] result in pair.Value.resultList)
                {
                    // Scores are written digit by digit with no separator, so {5,3} followed by
                    // {2,4} gives 5324.
                    resultString.Append(result[0]).Append(result[1]);
                }
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict["i"] = pair.Key.SerializeIdentity();
                dict["s"] = resultString.ToString();
                list.Add(dict);
            }
            return list;
        }

        public bool Deserialize(object a_obj)
        {
            List<object> list = (List<object>)a_obj;
            foreach (Dictionary<string, object> dict in list)
            {
                Identity identity = new Identity();
                identity.DeserializeIdentity(dict["i"]);
                Statistics stats = new Statistics();
                string resultString = (string)dict["s"];
                // Reads two characters per result, each as one digit ('5' − '0' = 5), so each
                // stored score must be a single digit.
                for (int i = 0; i < resultString.Length; i += 2)
                {
                    stats.AddResult(resultString[i] - '0', resultString[i + 1] - '0');
                }
                stats.Summarise();
                // Dictionary.Add throws if an equal identity is already a key.
                this.Add(identity, stats);
            }
            return true;
        }
    }
}
