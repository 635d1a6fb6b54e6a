/*
 * Describes a player and defines how two players compare, hash and convert to and from a
 * dictionary with short keys. The iconName property returns pseudo when the stored icon is player.
 * That substituted value is what the copy constructor, equality, ordering and serialisation all
 * see. When either side has a pseudo, equality and hashing rest on pseudo alone; otherwise they
 * use name, iconName and type.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;

namespace Mijnlieff.Model
{
	public class Identity : IEquatable<Identity>, IComparable<Identity>
	{
		public string name;
		public string shortID;
		private string _iconName;
		public string pseudo;
		public int rank;
		public string facebookID;
		public string gamecenterID;
		public string avatarURL;
		public string capabilities;
		public int    gameVersion;
		
		public PlayerType type;
		
		public Identity ()
		{
			
		}
		
		public Identity (string a_name, string a_shortID, string a_iconName, PlayerType a_type, int a_rank)
		{
			name = a_name;
			shortID = a_shortID;
			iconName = a_iconName;
			type = a_type;
			rank = a_rank;
		}
		
		public Identity (string a_name, string a_shortID, string a_iconName, string a_pseudo, PlayerType a_type, int a_rank)
		{
			name = a_name;
			shortID = a_shortID;
			iconName = a_iconName;
			pseudo = a_pseudo;
			type = a_type;
			rank = a_rank;
		}
		
		public Identity (Identity a_identity)
		{
			name = a_identity.name;
			shortID = a_identity.shortID;
			// Copying through the getter means a source with icon player and a pseudo gives a copy
			// whose stored icon is that pseudo.
			iconName = a_identity.iconName;
			pseudo = a_identity.pseudo;
			type = a_identity.type;
			rank = a_identity.rank;
			facebookID = a_identity.facebookID;
			gamecenterID = a_identity.gamecenterID;
			avatarURL = a_identity.avatarURL;
			capabilities = a_identity.capabilities;
			gameVersion = a_identity.gameVersion;
		}
		
		public string iconName
		{
			get { return _iconName == "player" && pseudo != null ? pseudo : _iconName; }
			set { _iconName = value; }
		}
		
		public override string ToString ()
		{
			if (pseudo != null)
				return "Identity(pseudo='" + pseudo + "' [" + type + ":" + rank + "])";
			else
				return "Identity(name='" + name + "', iconName='" + iconName + "', type=" + type + "[" + rank + "])";
		}
		
		public override int GetHashCode ()
		{
			return pseudo != null ? ("pseudo='" + pseudo).GetHashCode () : ("name=" + name + ",iconName=" + iconName + ", type=" + type).GetHashCode ();
		}
	    
	    public bool Equals(Identity other)
    	{
        	if (other == null) 
				return false;
			// An identity with a pseudo never equals one without, since its pseudo is then
			// compared against null.
			if (pseudo != null || other.pseudo != null)
				return pseudo == other.pseudo;
			else
				return name == other.name && iconName == other.iconName && type == other.type;
    	}

		/// <summary>
		/// Sorts by type first, then by pseudo, iconName and name. String.Compare puts null before
		/// any string, and a null other sorts before this one.
		/// </summary>
		public int CompareTo(Identity other)
		{
			if (other == null) 
				return 1;
			if (type < other.type)
				return -1;
			if (type > other.type)
				return 1;
			if (pseudo != other.pseudo)
				return String.Compare(pseudo, other.pseudo);
			if (iconName != other.iconName)
				return String.Compare(iconName, other.iconName);
			return String.Compare(name, other.name);
		}

		public object SerializeIdentity ()
		{
			Dictionary<string,object> data = new Dictionary<string, object> ();
			data.Add ("n", name);
			if (shortID != null)
				data.Add ("s", shortID);
			data.Add ("i", iconName);
			// The p key is written even when pseudo is null; the n, i, t and r keys are always
			// written too.
			data.Add ("p", pseudo);
			data.Add ("t", type);
			data.Add ("r", rank);
			if (facebookID != null)
				data.Add ("fb", facebookID);
			if (gamecenterID != null)
				data.Add ("gc", gamecenterID);
			if (avatarURL != null)
				data.Add ("a", avatarURL);
			if (capabilities != null)
			{
				// The encoded application version is written under v only when capabilities are
				// set, and DeserializeIdentity reads it back into gameVersion.
				data.Add ("v", SELROZA.ZalvaRa.GetEncodedApplicationVersion());
				data.Add ("cap", capabilities);
			}
			return data;
		}
		
		public bool DeserializeIdentity (object a_obj)
		{
			// The t, n, i and p keys must be present, or the lookup throws. Numbers must arrive
			// boxed as long for the (int)(long) casts to succeed.
			Dictionary<string,object> data = (Dictionary<string, object>)a_obj;
		
			type = (PlayerType)Enum.Parse (typeof(PlayerType), (string)data["t"]);

			name = (string)(data["n"]);
			iconName = (string)(data["i"]);
			pseudo = (string)(data["p"]);
			if (data.ContainsKey("s"))
				shortID = (string)(data["s"]);
			if (data.ContainsKey("r"))
				rank = (int)(long)(data["r"]);
			if (data.ContainsKey("fb"))
				facebookID = (string)(data["fb"]);
			if (data.ContainsKey("gc"))
				gamecenterID = (string)(data["gc"]);
			if (data.ContainsKey("a"))
				avatarURL = (string)(data["a"]);
				
			// A missing or empty name falls back to pseudo, which may itself be null.
			if (name == null || name == "")
				name = pseudo;
		
			if (data.ContainsKey("cap"))
				capabilities = (string)(data["cap"]);
			if (data.ContainsKey("v"))
				gameVersion = (int)(long)(data["v"]);

			return true;
		}
	}
}
