/*
 * Models tiles and a player's supply of them. TileModel is a colour and a type, written as two
 * symbol characters. TileStackModel is the list of tiles a player still holds. It starts with two
 * tiles of each type, is counted per type for the AI, and is saved as a list of the two-character
 * strings.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Mijnlieff.Model
{
	[Serializable]
	public class TileModel : IEquatable<TileModel>
	{
        public TileColour colour;
        public TileType type;

        public TileModel()
        {
        }

        public TileModel(TileColour a_colour, TileType a_type)
        {
            this.colour = a_colour;
            this.type = a_type;
        }

        public bool Equals(TileModel other)
        {
            return (this.colour == other.colour) && (this.type == other.type);
        }

        public string Serialize()
        {
            return string.Empty + this.colour.Symbol() + this.type.Symbol();
        }

        public bool Deserialize(object a_obj)
        {
            string tileString = (string)a_obj;
            // Any first character other than ^ gives Dark.
            this.colour = (tileString[0] == '^') ? TileColour.Light : TileColour.Dark;
            this.type = GetTypeFromSymbol(tileString[1]);
            return true;
        }

        /// <summary>
        /// Both S and + read as Straight, and any unrecognized symbol gives None.
        /// </summary>
        public static TileType GetTypeFromSymbol(char a_symbol)
        {
            switch (a_symbol)
            {
                case 'S':
                case '+':
                    return TileType.Straight;
                case 'X':
                    return TileType.Diagonal;
                case 'H':
                    return TileType.Puller;
                case '@':
                    return TileType.Pusher;
                default:
                    return TileType.None;
            }
        }
    }

    public class TileStackModel : List<TileModel>
    {
        public TileStackModel()
        {
        }

        /// <summary>
        /// Clears the stack, then adds two tiles for each type value from 0 to 3, eight tiles in
        /// all.
        /// </summary>
        public void Initialise(TileColour a_colour)
        {
            this.Clear();
            for (int typeIndex = 0; typeIndex < 4; typeIndex++)
            {
                for (int count = 0; count < 2; count++)
                {
                    TileModel tile = new TileModel(a_colour, (TileType)typeIndex);
                    this.Add(tile);
                }
            }
        }

        /// <summary>
        /// Writes this stack's count per type into row a_playerIndex, zeroing columns 0 to 3 first.
        /// Each tile's type value is used as the column index.
        /// </summary>
        public void PopulateAIPieceCountArray(int[,] a_aiPieceCount, int a_playerIndex)
        {
            for (int j = 0; j < 4; j++)
            {
                a_aiPieceCount[a_playerIndex, j] = 0;
            }
            foreach (TileModel tileModel in this)
            {
                int index = (int)tileModel.type; 
                a_aiPieceCount[a_playerIndex, index]++;
            }
        }

        /// <summary>
        /// Hides List.Remove so that tiles match by colour and type rather than by reference, and
        /// removes only the first match. A call made through a List&lt;TileModel&gt; reference
        /// still uses the base method.
        /// </summary>
        public new bool Remove(TileModel a_tile)
        {
            int index = this.FindIndex(t => t.Equals(a_tile));
            if (index >= 0)
            {
                this.RemoveAt(index);
                return true;
            }
            else
            {
                return false;
            }
        }

        public object Serialize()
        {
            List<string> list = new List<string>();
            foreach (TileModel tile in this)
            {
                list.Add(tile.Serialize());
            }
            return list;
        }

        public bool Deserialize(object a_obj)
        {
            List<object> list = (List<object>)a_obj;
            this.Clear();
            foreach (object obj in list)
            {
                TileModel tile = new TileModel();
                tile.Deserialize(obj);
                this.Add(tile);
            }
            return true;
        }
    }
}
