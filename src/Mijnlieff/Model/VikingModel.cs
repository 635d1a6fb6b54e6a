/*
 * Defines the fixed roster of AI opponents as personality models, each with an AI identity, tuning
 * values, a height, a sex and a preferred board number. The static lookups search vikingList in
 * order with List.Find or FindIndex, so the first matching entry wins. They return null or -1 when
 * nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;
using Mijnlieff.Model.AI;

namespace Mijnlieff.Model
{
	public class VikingModel : PersonalityModel
	{
		public float height;
		public Sex sex;
		public enum Sex { Male, Female };
		
	    //
		// STATIC lists of Vikings
		//
		
		public static List<VikingModel> vikingList = new List<VikingModel>
		{
			new VikingModel ("Olaf",    Sex.Male,   "O", "olaf",        2, 1.0f,  3.0f, 1.0f,   0.1f,   0.4f, 0.1f,    1.0f, 0.3f, 0.2f, 0.05f, 1, 933, 0),
			new VikingModel ("Helga",   Sex.Female, "h", "helga",       3, 1.0f,  3.0f, 0.7f,   0.15f,  0.3f, 0.15f,   1.0f, 0.3f, 0.25f, 0.13f, 2, 924, 0),
			new VikingModel ("Gunnar",  Sex.Male,   "G", "gunnar",      4, 1.0f,  4.0f, 0.6f,   0.2f,   0.5f, 0.2f,    1.0f, 0.6f, 0.3f, 0.15f, 3, 969, 0),
			new VikingModel ("Ingrid",  Sex.Female, "i", "ingrid",      4, 1.0f,  5.0f, 0.5f,   0.5f,   0.2f, 0.6f,    1.0f, 0.8f, 0.35f, 0.2f, 4, 908, 0),
			new VikingModel ("Erik",    Sex.Male,   "E", "erik",        5, 1.0f,  7.0f, 0.4f,   0.3f,   1.5f, 0.1f,    1.0f, 0.8f, 0.4f, 0.28f, 5, 900, 0),
			new VikingModel ("Greta",   Sex.Female, "g", "greta",       5, 1.0f,  9.0f, 0.4f,   0.4f,   0.8f, 0.5f,    1.0f, 0.6f, 0.45f, 0.3f, 6, 1061, 0),
			new VikingModel ("Ulfrik",  Sex.Male,   "U", "ulfrik",      5, 2.0f, 11.0f, 0.2f,   0.75f,  0.1f, 0.4f,    2.0f, 0.3f, 0.5f, 0.35f, 7, 1090, 0),
			new VikingModel ("Leina",   Sex.Female, "l", "leina",       6, 2.0f, 13.0f, 0.15f,  0.6f,   0.3f, 1.5f,    2.0f, 0.4f, 0.65f, 0.4f, 8, 947, 1),
			new VikingModel ("Ragnar",  Sex.Male,   "R", "ragnar",      7, 2.0f, 15.0f, 0.1f,   0.9f,   0.2f, 0.7f,    2.0f, 0.3f, 0.7f, 0.5f, 9, 902, 2),
			new VikingModel ("Matilda", Sex.Female, "m", "matilda",     8, 2.0f, 18.0f, 0.075f, 0.8f,   0.2f, 0.6f,    2.0f, 0.3f, 0.8f, 0.7f, 10, 879, 3),
			new VikingModel ("Magnus",  Sex.Male,   "M", "magnus",      9, 2.0f, 19.0f, 0.05f,  1.0f,   0.1f, 0.85f,   3.0f, 0.2f, 0.9f, 0.9f, 11, 1083, 4),
			new VikingModel ("Astrid",  Sex.Female, "a", "astrid",     10, 2.0f, 21.0f, 0.025f, 1.0f,   0.1f, 0.95f,   4.0f, 0.3f, 1.0f, 1.0f, 12, 967, 5),
			new VikingModel ("Ulfrik",  Sex.Male,   "u", "ulfrik",      0, 1.0f,  3.0f, 0.9f,  -0.2f,  -0.1f, -0.5f,   1.0f, 0.2f, 0.0f, 0.1f, 0, 1090, 0),
		};
		
		/// <summary>
		/// Arguments follow the order of the roster columns. Olaf has depth 2, think time 1 to 3,
		/// heuristic random 1.0, CV multiplier 0.1, greed 0.4, cruelty 0.1, piece preference 1.0,
		/// cluster preference 0.3, learn strength 0.2, play strength 0.05, rank 1, height 933 and
		/// layout 0.
		/// </summary>
		public VikingModel (string a_name, Sex a_sex, string a_shortID, string a_iconName, int a_aiDepth, float a_aiMinThinkTime, float a_aiMaxThinkTime,
							float a_aiHeuristicRandom, float a_aiCVMultiplier, float a_aiGreedCoefficient, float a_aiCrueltyCoefficient, 
							float a_aiPiecePreference, float a_aiClusterPreference, float a_aiLearnStrength, float a_aiPlayStrength, 
							int a_rank, int a_height, int a_layoutID)
		{
			// Every viking gets an AI-type identity with no pseudo, so its iconName is returned
			// unchanged.
			identity = new Identity (a_name, a_shortID, a_iconName, PlayerType.AI, a_rank);
			// The integer height is stored as a float.
			height = a_height;
			aiDepth = a_aiDepth;
			aiHeuristicRandom = a_aiHeuristicRandom;
			aiCVMultiplier = a_aiCVMultiplier;
			aiMinThinkTime = a_aiMinThinkTime;
			aiMaxThinkTime = a_aiMaxThinkTime;
			aiGreedCoefficient = a_aiGreedCoefficient;
			aiCrueltyCoefficient = a_aiCrueltyCoefficient;
			aiPiecePreference = a_aiPiecePreference;
			aiClusterPreference = a_aiClusterPreference;
			aiLearnStrength = a_aiLearnStrength;
			aiPlayStrength = a_aiPlayStrength;
			
			// The roster uses values from 0 to 5 here.
			aiPreferredBoard = a_layoutID;
			
			sex = a_sex;
		}
		
		// 
		// manual serialisation/deserialisation
		//
		
		public object Serialize ()
		{
			Dictionary<string,object> vikingObject = new Dictionary<string, object>();
			return vikingObject;
		}

		public override string ToString ()
		{
			return "Viking " + identity.ToString ();
		}
		
		
		// --------- Static Viking utility methods ----------

		public static VikingModel GetVikingByIconName (string a_iconName)
		{
			// Two entries use the iconName ulfrik. This returns the rank-7 one, and
			// FindVikingIndex returns its index, 6.
			return vikingList.Find ((VikingModel obj) => obj.identity.iconName == a_iconName);
		}
		
		public static VikingModel GetTutorialViking ()
		{
			// The rank-0 entry, the second Ulfrik, is the one returned as the tutorial viking.
			return vikingList.Find ((VikingModel obj) => obj.identity.rank == 0);
		}
		
		public static VikingModel GetVikingByRank (int a_rank)
		{
			return vikingList.Find ((VikingModel obj) => obj.identity.rank == a_rank);
		}

		public static int FindVikingIndex (string a_iconName)
		{
			return vikingList.FindIndex ((VikingModel obj) => obj.identity.iconName == a_iconName);
		}
	}
}
