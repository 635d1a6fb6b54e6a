using System;


namespace SELROZA {
	/// <summary>
	/// One achievement from the Exoset list: a counter that unlocks once it reaches required. An
	/// unlocked achievement keeps its count. Whether it is hidden is read by nothing, so not kept.
	/// </summary>
	public class Achievement {
		public int index;
		public string name;
		public string gcid;
		public int required;
		public int achieved;
		public bool viewed;
		public bool announced;


		public Achievement (int a_index, string a_name, string a_gcid, int a_required, bool a_hidden) {
			index = a_index;
			name = a_name;
			gcid = a_gcid;
			required = a_required;
		}


		/// <summary>
		/// Returns true only when this step unlocks it.
		/// </summary>
		public bool IncCounter(int a_value) {
			return SetAchieved(achieved + a_value);
		}


		public bool SetAchieved(int a_achieved) {
			if ( Unlocked() ) {
				return false;
			}
			achieved = a_achieved;
			return Unlocked();
		}


		public void ResetCounter() {
			achieved = 0;
		}


		public bool Unlocked() {
			return achieved >= required;
		}


		public int PercentageAwarded() {
			return Math.Min(100, achieved * 100 / required);
		}


		public string GetLocalizedName() {
			return Localization.Localize("AchTitle_" + name);
		}
	}


	/// <summary>
	/// Wins against one viking, as Light and as Dark, in TrayLayout.standardLayoutArray's six
	/// slots.
	/// </summary>
	public class AchievementBoardStat {
		// GridModel's layout hashes, each slot's landscape and portrait forms in turn; every
		// layout played is one of these.
		static readonly int[] layoutHashes = {
			4784256, 4195458, 5050496, 6325378, 4735104, 4334722,
			5316736, 8455298, 3219592, 8717441, 1131664, 9044992 };

		public string name;
		public int[] winsAsLight = new int[6];
		public int[] winsAsDark = new int[6];


		public AchievementBoardStat (string a_name) {
			name = a_name;
		}


		public void incLightWins(int a_layoutHash) {
			winsAsLight[Array.IndexOf(layoutHashes, a_layoutHash) / 2]++;
		}


		public void incDarkWins(int a_layoutHash) {
			winsAsDark[Array.IndexOf(layoutHashes, a_layoutHash) / 2]++;
		}


		public int gamesWonAsLight() {
			int total = 0;
			foreach (int wins in winsAsLight) {
				total += wins;
			}
			return total;
		}


		public int gamesWonAsDark() {
			int total = 0;
			foreach (int wins in winsAsDark) {
				total += wins;
			}
			return total;
		}


		/// <summary>
		/// Layouts won on at least once, as either colour.
		/// </summary>
		public int boardsWithWinOfEitherColour() {
			int count = 0;
			for (int i = 0; i < winsAsLight.Length; i++) {
				if ( winsAsLight[i] + winsAsDark[i] > 0 ) {
					count++;
				}
			}
			return count;
		}


		/// <summary>
		/// Layouts won on with one and the same colour: the better of Light's and Dark's counts.
		/// </summary>
		public int boardsWithWinOfAColour() {
			int light = 0;
			int dark = 0;
			for (int i = 0; i < winsAsLight.Length; i++) {
				if ( winsAsLight[i] > 0 ) {
					light++;
				}
				if ( winsAsDark[i] > 0 ) {
					dark++;
				}
			}
			return Math.Max(light, dark);
		}
	}
}
