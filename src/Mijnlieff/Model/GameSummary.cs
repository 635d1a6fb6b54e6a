/*
 * Tracks one game as it appears in the player's list. The GameState extensions sort states into
 * three groups: current, finished and needing action. GameSummary holds the opponent, state, match
 * id and the unseen, nudge and chat flags. Serialize writes these into a string-keyed dictionary
 * and leaves out the opponent, timestamp, nudge and chat keys when they hold no value. Deserialize
 * reads the same keys back and treats a missing key as the default. CompareByRequiresAction uses
 * the same state groups to sort a list so that games waiting on the player come first.
 */
using System;
using System.Collections.Generic;

namespace Mijnlieff.Model
{
    public static class GameStateExtensions
    {
        /// <summary>
        /// True for states that are in play, in a challenge, or finished. Any other GameState value
        /// counts as not current, and Deserialize then skips restoring the unseen-moves flag.
        /// </summary>
        public static bool IsCurrent(this GameState a_state)
        {
            return (a_state == GameState.YourTurn) ||
                (a_state == GameState.OpponentsTurn) ||
                (a_state == GameState.InProgress) ||
                (a_state == GameState.ChallengeReceived) ||
                (a_state == GameState.ChallengeSent) ||
                a_state.IsGameOver();
        }

        public static bool IsGameOver(this GameState a_state)
        {
            return (a_state == GameState.YouWon) ||
                (a_state == GameState.OpponentWon) ||
                (a_state == GameState.Draw) ||
                (a_state == GameState.LightResigned) ||
                (a_state == GameState.DarkResigned) ||
                (a_state == GameState.LightWon) ||
                (a_state == GameState.DarkWon);
        }

        /// <summary>
        /// The comparer uses this both on its own and combined with hasUnseenMoves, so it decides
        /// which games sort to the top of the list.
        /// </summary>
        public static bool RequiresAction(this GameState a_state)
        {
            return (a_state == GameState.ChallengeReceived) ||
                (a_state == GameState.YourTurn) ||
                (a_state == GameState.InProgress);
        }
    }

    public class GameSummary : IEquatable<GameSummary>
    {
        public Identity opponent;
        public GameState state;
        public string matchID;
        public int[] finalScoreList;
        /// <summary>
        /// Starts at creation time in UTC. DateTime.MinValue stands for an unknown time: Serialize
        /// skips it and Deserialize falls back to it.
        /// </summary>
        public DateTime lastUpdate = DateTime.UtcNow;
        /// <summary>
        /// MinValue means no nudge has been sent; HasSentNudge and TimeSinceNudge both test against
        /// it.
        /// </summary>
        public DateTime lastNudgeSent = DateTime.MinValue;
        public bool hasUnseenMoves;
        public bool hasReceivedNudge;
        public bool hasReceivedChat;
        public bool isOutOfDate;
        public bool hadNetworkError;

        public GameSummary()
        {
        }

        public GameSummary(Identity a_opponent, GameState a_state, DateTime a_lastUpdate, string a_matchID = null, bool a_hasUnseenMoves = false)
        {
            this.opponent = a_opponent;
            this.state = a_state;
            this.matchID = a_matchID;
            this.hasUnseenMoves = a_hasUnseenMoves;
            this.lastUpdate = a_lastUpdate;
        }

        /// <summary>
        /// Builds text such as name:abc (YourTurn; unseen). The match id part is dropped when
        /// empty, and opponent must not be null here.
        /// </summary>
        public override string ToString()
        {
            string result = this.opponent.name;
            if (!string.IsNullOrEmpty(this.matchID))
            {
                result += ":" + this.matchID;
            }
            result += " (" + this.state;
            if (this.hasUnseenMoves)
            {
                result += "; unseen";
            }
            result += ")";
            return result;
        }

        public object Serialize()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            if (this.opponent != null)
            {
                dict.Add("opponent", this.opponent.SerializeIdentity());
            }
            dict.Add("state", this.state);
            dict.Add("matchID", this.matchID);
            dict.Add("hasUnseenMoves", this.hasUnseenMoves);
            // An unknown time is left out. Any other time is written as round-trip ("o") text so
            // that Deserialize can parse it back.
            if (this.lastUpdate > DateTime.MinValue)
            {
                dict.Add("t", this.lastUpdate.ToString("o"));
            }
            if (this.HasSentNudge())
            {
                dict.Add("sendNudge", this.lastNudgeSent);
            }
            // These flags are written only when set, so Deserialize treats the key's presence
            // alone as true.
            if (this.hasReceivedNudge)
            {
                dict.Add("rcvNudge", this.hasReceivedNudge);
            }
            if (this.hasReceivedChat)
            {
                dict.Add("rcvChat", this.hasReceivedChat);
            }
            return dict;
        }

        public bool Deserialize(object a_obj)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)a_obj;
            if (dict.ContainsKey("opponent"))
            {
                this.opponent = new Identity();
                this.opponent.DeserializeIdentity(dict["opponent"]);
            }
            // state and matchID are read without a key check, so both must be present in the
            // stored dictionary.
            this.state = (GameState)Enum.Parse(typeof(GameState), (string)dict["state"]);
            this.matchID = (string)dict["matchID"];
            // The unseen flag is restored only for current states; for finished or other states it
            // keeps the value it had before this call.
            if (dict.ContainsKey("hasUnseenMoves") && this.state.IsCurrent())
            {
                this.hasUnseenMoves = (bool)dict["hasUnseenMoves"];
            }

            DateTime date;
            if (dict.ContainsKey("t") && DateTime.TryParse((string)dict["t"], out date))
            {
                this.lastUpdate = date;
            }
            else
            {
                // A missing or unparsable time becomes MinValue, which is the same value Serialize
                // leaves out.
                this.lastUpdate = DateTime.MinValue;
            }

            DateTime nudgeDate;
            if (dict.ContainsKey("sendNudge") && DateTime.TryParse((string)dict["sendNudge"], out nudgeDate))
            {
                this.lastNudgeSent = nudgeDate;
            }
            if (dict.ContainsKey("rcvNudge"))
            {
                this.hasReceivedNudge = true;
            }
            if (dict.ContainsKey("rcvChat"))
            {
                this.hasReceivedChat = true;
            }

            // Remote games are flagged stale until refreshed; a summary stored without an opponent
            // is not.
            this.isOutOfDate = (this.opponent != null) && (this.opponent.type == PlayerType.Remote);
            return true;
        }

        /// <summary>
        /// Compares by opponent, state and match id only, so timestamps and flags do not count.
        /// this.opponent must not be null.
        /// </summary>
        public bool Equals(GameSummary other)
        {
            return this.opponent.Equals(other.opponent) &&
                (this.state == other.state) &&
                (this.matchID == other.matchID);
        }

        public bool HasSentNudge()
        {
            return this.lastNudgeSent > DateTime.MinValue;
        }

        public TimeSpan TimeSinceUpdate()
        {
            // lastUpdate may be UTC (UtcNow) or local (read back from storage), so it is taken as
            // local time before comparing with local Now.
            return DateTime.Now.Subtract(this.lastUpdate.ToLocalTime());
        }

        /// <summary>
        /// Returns zero when no nudge was sent. lastNudgeSent is set from local Now, so it needs no
        /// conversion here.
        /// </summary>
        public TimeSpan TimeSinceNudge()
        {
            return this.HasSentNudge() ? DateTime.Now.Subtract(this.lastNudgeSent) : TimeSpan.Zero;
        }

        public void SetNudgeSent()
        {
            this.lastNudgeSent = DateTime.Now;
        }

        public void ClearNudgeSent()
        {
            this.lastNudgeSent = DateTime.MinValue;
        }

        public void SetNudgeReceived()
        {
            this.hasReceivedNudge = true;
        }

        public void ClearNudgeReceived()
        {
            this.hasReceivedNudge = false;
        }

        public void SetChatReceived()
        {
            this.hasReceivedChat = true;
        }

        public void ClearChatReceived()
        {
            this.hasReceivedChat = false;
        }

        public class CompareByRequiresAction : IComparer<GameSummary>
        {
            public CompareByRequiresAction()
            {
            }

            /// <summary>
            /// Sort order: nulls go last. Games needing action, by state or by unseen moves, go
            /// first. Within a group, received nudges come first, then action-by-state before
            /// unseen-only, then by opponent name, with missing opponents or names last. Example: a
            /// is in OpponentsTurn with unseen moves and b is in YourTurn, so both need action.
            /// Their states differ on RequiresAction, so the nudge step is skipped and b comes
            /// first.
            /// </summary>
            public int Compare(GameSummary a, GameSummary b)
            {
                if ((a == null) || (b == null))
                {
                    return (a == b) ? 0 : ((a == null) ? 1 : -1);
                }

                // Bubble anything that's my move to the top
                bool aRequiresAction = a.state.RequiresAction() || a.hasUnseenMoves;
                bool bRequiresAction = b.state.RequiresAction() || b.hasUnseenMoves;
                if (aRequiresAction && !bRequiresAction)
                {
                    return -1;
                }
                if (!aRequiresAction && bRequiresAction)
                {
                    return 1;
                }

                // The nudge tie-break applies only when both states agree on RequiresAction;
                // otherwise the next step decides the order.
                if ((a.state.RequiresAction() == b.state.RequiresAction()) &&
                    (a.hasReceivedNudge != b.hasReceivedNudge))
                {
                    return a.hasReceivedNudge ? -1 : 1;
                }

                if (a.state.RequiresAction() != b.state.RequiresAction())
                {
                    return a.state.RequiresAction() ? -1 : 1;
                }

                if ((a.opponent == null) || (b.opponent == null))
                {
                    return (a.opponent == b.opponent) ? 0 : ((a.opponent == null) ? 1 : -1);
                }

                if ((a.opponent.name == null) || (b.opponent.name == null))
                {
                    return (a.opponent.name == b.opponent.name) ? 0 : ((a.opponent.name == null) ? 1 : -1);
                }
                // The final tie-break is a culture-sensitive string comparison of the names.
                return a.opponent.name.CompareTo(b.opponent.name);
            }
        }
    }
}
