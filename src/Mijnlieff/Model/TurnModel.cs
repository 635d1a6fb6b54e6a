/*
 * Represents one move: which player placed which tile type where, and whether the move is synced.
 * GetTurnHash packs a move into a ushort for LearningModel's game matching. Serialize and
 * Deserialize use a short list with an optional state flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Mijnlieff.Model
{
    public class TurnModel
    {
        public int playerIndex;
        public GridCoordinate position;
        public TileType tileType;
        public TurnState state;

        /// <summary>
        /// Defaults to Synced, the same state a deserialized turn gets when it has no flag.
        /// </summary>
        public TurnModel()
        {
            this.state = TurnState.Synced;
        }

        public TurnModel(int a_playerIndex, GridCoordinate a_position, TileType a_tileType, TurnState a_state=TurnState.NotYetSynced)
        {
            this.playerIndex = a_playerIndex;
            this.position = a_position;
            this.tileType = a_tileType;
            this.state = a_state;
        }

        public void SetSynced()
        {
            this.state = TurnState.Synced;
        }

        public TurnModel Clone()
        {
            return new TurnModel(this.playerIndex, this.position, this.tileType, this.state);
        }

        public override string ToString()
        {
            return "[" + this.playerIndex + ":" + this.tileType + "@" + this.position + "]";
        }

        /// <summary>
        /// The player is bit 0, the type starts at bit 1, the column at bit 4 and the row at bit 8.
        /// For example, player 1, type 2, column 3, row 2 gives 1 + 4 + 48 + 512 = 565. A None turn
        /// keeps only the player and type bits.
        /// </summary>
        public ushort GetTurnHash()
        {
            ushort turnHash = 0;
            if (this.tileType == TileType.None)
            {
                turnHash = (UInt16)(this.playerIndex + ((int)this.tileType << 1));
            }
            else
            {
                turnHash = (UInt16)(this.playerIndex + ((int)this.tileType << 1) + (this.position.column << 4) + (this.position.row << 8));
            }
            return turnHash;
        }

        public object Serialize()
        {
            List<object> list = new List<object>();
            list.Add(this.playerIndex);
            list.Add(this.position.column);
            list.Add(this.position.row);
            list.Add(this.tileType.Symbol());
            // Synced turns carry no fifth element. NotYetSynced is written as S and every other
            // state as D.
            if (this.state != TurnState.Synced)
            {
                list.Add(this.state == TurnState.NotYetSynced ? "S" : "D");
            }
            return list;
        }

        public bool Deserialize(object a_obj)
        {
            List<object> list = (List<object>)a_obj;
            this.playerIndex = (int)(long)list[0];
            this.position.column = (int)(long)list[1];
            this.position.row = (int)(long)list[2];
            string typeString = (string)list[3];
            this.tileType = TileModel.GetTypeFromSymbol(typeString[0]);
            // A missing or unrecognized flag reads as Synced.
            if ((list.Count == 5) && ((string)list[4] == "S"))
            {
                this.state = TurnState.NotYetSynced;
            }
            else if ((list.Count == 5) && ((string)list[4] == "D"))
            {
                this.state = TurnState.NotYetDisplayed;
            }
            else
            {
                this.state = TurnState.Synced;
            }
            return true;
        }
    }
}
