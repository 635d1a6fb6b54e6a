namespace Mijnlieff.Model.AI {

	/// <summary>
	/// Tuning settings for one computer opponent, serializable so they can be set in the editor.
	/// </summary>
	[System.Serializable]
	public class PersonalityModel {
		public Identity identity;

		public int aiDepth;
		public float aiHeuristicRandom;

		/// <summary>
		/// Think times are presumably seconds; the min and max bound how long a move may take.
		/// </summary>
		public float aiMinThinkTime = 2;
		public float aiMaxThinkTime = 20;
		public float aiCVMultiplier = 10;

		// 'Knobs' that can be used to change the personality traits of the AI.
		public float aiPlayStrength = 1.0F;    // 1.0 == play at a performance that's good as its depth allows - 0.9 == 10% handicap
		public float aiGreedCoefficient = 0.0F; // 0.0 == All moves equal priority - 1.0 == favours pieces which can kill

		/// <summary>
		/// Each preference is a multiplier around 1.0, so 1.0 leaves the default behaviour
		/// untouched.
		/// </summary>
		public float aiPiecePreference = 1.0F; // 1.0 = no preferences - 0.0 to use only diagonals; 2.0 to use only pushers
		public float aiClusterPreference = 1.0F;// 1.0 = no preferences - 0.0 means go away from clusters - 2.0 means go towards clusters

		/// <summary>
		/// Values between the end points blend the two behaviours described.
		/// </summary>
		public float aiCrueltyCoefficient = 0.0F;	// 0.0 = Stop once there's no more points to score - 1.0 = leave no move which is of value unless it has strongly negative estimates for subsequent best play
		public float aiLearnStrength = 0.0F; // 0.0 = no learning for this AI - invisible

		public int aiPreferredBoard;
	}
}
