/*
 * Represents a player in one game: an Identity plus a tile colour, an optional AI viking model and
 * a suggested turn. Serialize writes short keys into a dictionary. For a Local player it swaps in
 * the local user's identity, and for AI players it adds a tutor or vi key. Deserialize reads those
 * keys back, taking the identity from the viking model when vi is present and from the stored keys
 * otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Mijnlieff.Model
{
	[Serializable]
	public class PlayerModel : Identity
	{
        public TileColour tileColour;
        public VikingModel vikingModel;
        public TurnModel suggestedTurn;

        public PlayerModel() : base()
        {
        }

        public PlayerModel(TileColour a_tileColour, Identity a_identity)
            : base(a_identity)
        {
            this.tileColour = a_tileColour;
        }

        /// <summary>
        /// Sets the identity fields directly and clears pseudo, instead of copying them from an
        /// existing Identity.
        /// </summary>
        public PlayerModel(TileColour a_tileColour, PlayerType a_type, string a_name, string a_iconName)
        {
            this.tileColour = a_tileColour;
            this.name = a_name;
            this.iconName = a_iconName;
            this.pseudo = null;
            this.type = a_type;
        }

        public PlayerModel(TileColour a_tileColour, VikingModel a_vikingModel)
            : base(a_vikingModel.identity)
        {
            this.tileColour = a_tileColour;
            this.vikingModel = a_vikingModel;
        }

        public void Initialise()
        {
            suggestedTurn = null;
        }

        public object Serialize(Identity a_localUserIdentity)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("c", tileColour.Symbol());

            // An AI of rank 0 is written as tutor and any other AI by its icon name, which
            // Deserialize uses to look the viking up again.
            if (this.type == PlayerType.AI)
            {
                // Piggy-back the rank of the AI player on to the tutorial flag
                if (this.rank == 0)
                {
                    dict.Add("tutor", 1);
                }
                else
                {
                    dict.Add("vi", this.iconName);
                }
            }

            // For a Local player, when a local identity is given, that identity's fields are
            // written instead of this object's own.
            Identity identityToSerialize = (this.type == PlayerType.Local) && (a_localUserIdentity != null) ? a_localUserIdentity : this;
            dict.Add("t", identityToSerialize.type);
            dict.Add("n", identityToSerialize.name);
            dict.Add("i", identityToSerialize.iconName);
            dict.Add("p", identityToSerialize.pseudo);
            dict.Add("r", identityToSerialize.rank);
            if (identityToSerialize.facebookID != null)
            {
               dict.Add("fb", identityToSerialize.facebookID);
            }
            if (identityToSerialize.gamecenterID != null)
            {
               dict.Add("gc", identityToSerialize.gamecenterID);
            }
            if (identityToSerialize.avatarURL != null)
            {
               dict.Add("a", identityToSerialize.avatarURL);
            }

            // The version key is written only together with capabilities, so a reader finds both
            // keys or neither.
            if (identityToSerialize.capabilities != null)
            {
                dict.Add ("v", SELROZA.ZalvaRa.GetEncodedApplicationVersion());
                dict.Add ("cap", identityToSerialize.capabilities);
            }

            return dict;
        }

        public bool Deserialize(object a_obj)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)a_obj;
            string colourSymbol = (string)dict["c"];
            // Any colour symbol other than ^ is read as Dark.
            this.tileColour = (colourSymbol == "^") ? TileColour.Light : TileColour.Dark;
            // tutor only sets vikingModel. With no vi key present, the identity is then read from
            // t, n, i and p, as for a human player.
            if (dict.ContainsKey("tutor"))
            {
                this.vikingModel = VikingModel.GetTutorialViking();
            }
            if (dict.ContainsKey("vi"))
            {
                this.vikingModel = VikingModel.GetVikingByIconName((string)dict["vi"]);
                this.name = this.vikingModel.identity.name;
                this.iconName = this.vikingModel.identity.iconName;
                this.pseudo = this.vikingModel.identity.pseudo;
                this.type = this.vikingModel.identity.type;
                this.rank = this.vikingModel.identity.rank;
            }
            else
                {
                // t, n, i and p are required in this branch; every other key here is optional.
                this.type = (PlayerType)Enum.Parse(typeof(PlayerType), (string)dict["t"]);
                this.name = (string)dict["n"];
                this.iconName = (string)dict["i"];
                this.pseudo = (string)dict["p"];
                if (dict.ContainsKey("r"))
                {
                    // Integers come back from the JSON parse as long, hence the cast through long
                    // to int.
                    this.rank = (int)(long)dict ["r"];
                }
                if(dict.ContainsKey("fb"))
                {
                    this.facebookID = (string)dict["fb"];
                }
                if(dict.ContainsKey("gc"))
                {
                    this.gamecenterID = (string)dict["gc"];
                }
                if(dict.ContainsKey("a"))
                {
                    this.avatarURL = (string)dict["a"];
                }

                if(dict.ContainsKey("cap"))
                {
                    this.capabilities = (string)dict["cap"];
                }
                if(dict.ContainsKey("v"))
                {
                    this.gameVersion = (int)(long)dict["v"];
                }

            }

            return true;
        }
	}
}
