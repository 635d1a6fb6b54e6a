/*
 * A candidate move for the AI search, carrying position, tile, pass and first-move flags and the
 * values used to rank it. CompareTo orders moves best first.
 */
namespace Mijnlieff.Model.AI {
	
	public class Move: System.IComparable<Move> {
		public bool pass;
		public bool firstMove;
		public int x;
		public int y;
		public TileType tile;
		public int estimatedvalue;
		public int calculatedvalue;
		public int learnedvalue;
		public int playBookValue;

		public bool blocking;
		public bool vulnerable;

		public Move() { }

		public Move(
			bool a_isFirstMove,
			TileType a_lastTile,
			GridCoordinate a_position
		) {
			// Both scores start at -1, so an unscored move sorts after any move with a
			// non-negative score.
			this.calculatedvalue = -1;
			this.estimatedvalue = -1;
			this.pass = false;
			firstMove = a_isFirstMove;
			tile = a_lastTile;
			x = a_position.column;
			y = a_position.row;
			blocking = false;
			vulnerable = false;
		}

		public int CompareTo(Move otherMove) {
			if(null == otherMove)
				return 1;
			if(this.calculatedvalue == otherMove.calculatedvalue) { // Break ties
				// The comparison is negated so higher values sort first: calculated values 5 and 3
				// give -1, putting 5 ahead. Equal calculated values fall back to estimatedvalue in
				// the same way.
				return -this.estimatedvalue.CompareTo(otherMove.estimatedvalue);
			} else
				return -this.calculatedvalue.CompareTo(otherMove.calculatedvalue);
		}

    }
}
