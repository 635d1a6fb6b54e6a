/*
 * Holds one AI search state (board, per-player piece counts, scores, last move and player to move)
 * and renders it as indented text for tracing a search. stateString walks the inner 4x4 of the 8x8
 * board row by row and adds a side column to each row with counts, depth, current player, last
 * move and scores.
 */
namespace Mijnlieff.Model.AI {
	
	public class AIStateModel {
		public int stateCurrentPlayer;
		public int[, ] statePieceCount;
		public int[, ] stateBoard;
		public Move stateLastMove;
		public int[] stateScore;
		public System.DateTime creationtime;

		public AIStateModel() {
			// stateString reads only indices 1 to 4 of this 8x8 array, as column then row.
			this.stateBoard = new int[8, 8];
			statePieceCount = new int[2, 4];
			stateLastMove = new Move();
			stateScore = new int[2];
			creationtime = System.DateTime.Now;
		}

		public string stateString(int depth) {
			string retString = string.Empty;
			string cellString;
			string tabString = string.Empty;
			
			// The indent shrinks as depth grows: depth 14 gives two pairs, so four spaces, and
			// depth 16 or more gives none.
			for(int i = 0; i < 16 - depth; i++)
				tabString += "  ";
			for(int r = 0; r <= 3; r++) {
				retString += tabString;
				for(int c = 0; c <= 3; c++) {
					cellString = stateBoard[c + 1, r + 1].ToString();
					// The last-move cell shows its tile symbol plus v when stateCurrentPlayer is
					// 1, otherwise ^, instead of the raw cell number.
					if(stateLastMove.x == (c + 1) && stateLastMove.y == (r + 1)) {

						cellString = tileString(stateLastMove.tile);
						if(stateCurrentPlayer == 1)
							retString += cellString + "v";
						else
							retString += cellString + "^";
					} else {
						retString += cellString + " "; 
					}
				}
				if(r < 4) {
					// Row r pairs with piece-type index r, so the four rows list both players'
					// counts for each of the four types.
					retString += "  [ " + statePieceCount[0, r].ToString() + "  " + statePieceCount[1, r].ToString() + " ]";
				}
				if(r == 0) {
					retString += "X   D: " + depth.ToString();
				}
				if(r == 1) {
					retString += "+  CP: " + stateCurrentPlayer.ToString();
				}
				if(r == 2) {
					retString += "@  LM: (" + stateLastMove.x.ToString() + "," + stateLastMove.y.ToString() + ") t:" + stateLastMove.tile.ToString() + "  p:" +
						stateLastMove.pass.ToString() + " fm:" + stateLastMove.firstMove.ToString();
				}
				if(r == 3) {
					retString += "H  Sc: [ " + stateScore[0].ToString() + " ]  [ " + stateScore[1].ToString() + " ]";
				}
				retString += "\r\n";
			}

			return retString;
		}

		private string tileString(TileType tile) {
			switch(tile) {
				case TileType.Diagonal:
					return "X";
				case TileType.Straight:
					return "+";
				case TileType.Puller:
					return "@";
				case TileType.Pusher:
					return "H";
			}

			return string.Empty;
		}
    }
}
