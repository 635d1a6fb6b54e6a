/*
 * Loads chat settings from the Chat configuration branch and answers which emoticons a player may
 * use. Start just calls Load. Load clears both lists first, so calling it again replaces their
 * contents. Every lookup scans emoticonList in order.
 */
using System.Collections.Generic;

namespace Mijnlieff.Model {
	
	public class ChatModel {

		// Constants for Chat
		public struct EmoticonDefinition {
			public string name;
			public int unlockLevel;

			public EmoticonDefinition(string a_name, int a_unlockLevel) {
				name = a_name;
				unlockLevel = a_unlockLevel;
			}
		}

		/// <summary>
		/// Stays false until Load reads the Enabled setting.
		/// </summary>
		private bool enabled;															// Enable or disable chat for a wide variety of reasons

		public List<EmoticonDefinition> emoticonList = new List<EmoticonDefinition>();				// the list of emoticons that can appear
		public List<string> unlockAchievementList = new List<string>();

		public ChatModel() {
		}

		public void Start() {
			this.Load();
		}

		public void Load() {
			
			emoticonList.Clear();
			unlockAchievementList.Clear();

			Dictionary<string, object> exo = SELROZA.Exoset.GetBranchAsDictionary("Chat");

			// Enable / disable the chat system
			this.enabled = (bool)exo["Enabled"];

			List<object> emoticons = (List<object>)exo["Emoticons"];
			foreach(object o in emoticons) {
				Dictionary<string, object> dict = (Dictionary<string, object>)o;
				// The unlock number arrives boxed as a long, so it must be unboxed to long before
				// narrowing to int. A direct int cast would throw InvalidCastException.
				EmoticonDefinition ed = new EmoticonDefinition((string)dict["name"], (int)(long)dict["unlock"]);
				emoticonList.Add(ed);
			}

			List<object> unlockAchievements = (List<object>)exo["UnlockAchievements"];
			foreach(object o in unlockAchievements) {
				unlockAchievementList.Add((string)o);
			}
		}

		public List<EmoticonDefinition> GetEmoticonDefinitionList(int a_unlockLevel, bool a_addNextUnlockLevel) {

			List<EmoticonDefinition> set = new List<EmoticonDefinition>();

			foreach(EmoticonDefinition ed in this.emoticonList) {
				if(ed.unlockLevel <= a_unlockLevel) {
					set.Add(ed);
				}
			}

			// Next-level entries come after all unlocked ones: level 2 with the flag yields every
			// entry at or below 2, then those at exactly 3.
			if(a_addNextUnlockLevel) {
				foreach(EmoticonDefinition ed in emoticonList) {
					if(ed.unlockLevel == (a_unlockLevel+1)) {
						set.Add(ed);
					}
				}
			}

			return set;
		}

		public EmoticonDefinition GetEmoticonDefinition(string a_name) {
			foreach(EmoticonDefinition ed in this.emoticonList) {
				if(ed.name == a_name) {
					return ed;
				}
			}
			// A miss returns name null and unlockLevel -1, because the struct itself cannot be
			// null.
			return new EmoticonDefinition(null, -1);
		}

		public bool IsEnabled() {
			return this.enabled;
		}
	}
}
