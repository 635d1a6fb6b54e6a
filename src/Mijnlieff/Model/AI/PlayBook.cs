using System.Collections.Generic;

namespace Mijnlieff.Model.AI {
	/**
	 * This class contains the various fixed suggestions for the opening moves - on each board
	 * there are a small number of cells which are especially powerful, because they allow
	 * a straightforward nailing-down of larger areas of the board.
	 * 
	 * In 4x4, the 4 cells adjacent to the corners and the 4 cells adjacent to the centre.
	 * 
	 * In the phone knight, there's the Supercell, at C3 (in the north-east), and the powercells
	 * adjacent to it, and the innermost long-arms cells in the nearby corner...
	 * 
	 * ...and on the tablet knight all of these effects are mirrored by similarly named cells
	 * on the other side of the board.
	 * 
	 * The supercell - in the phone knight, it's the North-East player's home, which is attractive,
	 * but more than that, it gives that player total control of the centre strip cells, which as
	 * it happens are an excellent place to put the most dangerous kind of piece that can be.
	 * 
	 * The inner long-arm places are particularly good at defending against horizontal and
	 * vertical attacks, but because they're a corner cell, they're vulnerable to diagonal attacks.
	 * These are the first cells to look at investigating if the opponent is
	 * attacking diagonally, to see whether their strategy can be redirected.
	 * 
	 * The powercell group - contiguous with that inner long-arm cell, give a very strong control
	 * in the northern half of the board in spite of the vulnerability of the long-arm cell.
	 */
	public class PlayBook {

		/// <summary>
		/// Coordinates are (column, row) and zero-based, unlike the 1-based AIStateModel board.
		/// </summary>
		public static List<GridCoordinate> square_corners;
		public static List<GridCoordinate> square_edges;
		public static List<GridCoordinate> square_centres;

		public static List<GridCoordinate> phone_knight_supercells;
		public static List<GridCoordinate> phone_knight_powercells;
		public static List<GridCoordinate> phone_knight_longarms;

		public static List<GridCoordinate> tablet_knight_supercells;
		public static List<GridCoordinate> tablet_knight_powercells;
		public static List<GridCoordinate> tablet_knight_longarms;

		public static List<GridCoordinate> phone_crosshair_centres;
		public static List<GridCoordinate> tablet_crosshair_centres;

		public static List<GridCoordinate> phone_zigzag_centres;
		public static List<GridCoordinate> tablet_zigzag_centres;

		/// <summary>
		/// All data is static; instances only serve to call playValue.
		/// </summary>
		public PlayBook() {
		}

		static PlayBook() {

			/* square board */
			square_corners = new List<GridCoordinate>();
			square_corners.Add(new GridCoordinate(0,0));
			square_corners.Add(new GridCoordinate(0,3));
			square_corners.Add(new GridCoordinate(3,0));
			square_corners.Add(new GridCoordinate(3,3));

			square_edges = new List<GridCoordinate>();
			square_edges.Add(new GridCoordinate(0,1));
			square_edges.Add(new GridCoordinate(0,2));
			square_edges.Add(new GridCoordinate(3,1));
			square_edges.Add(new GridCoordinate(3,2));
			square_edges.Add(new GridCoordinate(1,0));
			square_edges.Add(new GridCoordinate(2,0));
			square_edges.Add(new GridCoordinate(1,3));
			square_edges.Add(new GridCoordinate(2,3));

			square_centres = new List<GridCoordinate>();
			square_centres.Add(new GridCoordinate(1,1));
			square_centres.Add(new GridCoordinate(1,2));
			square_centres.Add(new GridCoordinate(2,1));
			square_centres.Add(new GridCoordinate(2,2));


			/* phone knight */
			phone_knight_supercells = new List<GridCoordinate>();
			phone_knight_supercells.Add(new GridCoordinate(1,4));
			phone_knight_powercells = new List<GridCoordinate>();
			phone_knight_powercells.Add(new GridCoordinate(1,3));
			phone_knight_powercells.Add(new GridCoordinate(2,4));
			phone_knight_powercells.Add(new GridCoordinate(0,3));
			// The supercell is listed again here so a pusher on it gets both the supercell and
			// powercell bonuses.
			phone_knight_powercells.Add(new GridCoordinate(1,4)); // Also a supercell
			phone_knight_powercells.Add(new GridCoordinate(2,5));
			phone_knight_powercells.Add(new GridCoordinate(0,4));
			phone_knight_powercells.Add(new GridCoordinate(1,5));
			phone_knight_longarms = new List<GridCoordinate>();
			phone_knight_longarms.Add(new GridCoordinate(0,0));
			phone_knight_longarms.Add(new GridCoordinate(0,1));
			phone_knight_longarms.Add(new GridCoordinate(0,2));
			phone_knight_longarms.Add(new GridCoordinate(1,0));
			phone_knight_longarms.Add(new GridCoordinate(1,1));
			phone_knight_longarms.Add(new GridCoordinate(1,2));

			/* tablet knight */
			tablet_knight_supercells = new List<GridCoordinate>();
			tablet_knight_supercells.Add(new GridCoordinate(4,2));
			tablet_knight_powercells = new List<GridCoordinate>();
			tablet_knight_powercells.Add(new GridCoordinate(3,2));
			tablet_knight_powercells.Add(new GridCoordinate(4,1));
			tablet_knight_powercells.Add(new GridCoordinate(3,3));
			// Listed again as in the phone layout, so both bonuses stack.
			tablet_knight_powercells.Add(new GridCoordinate(4,2)); // Also a supercell
			tablet_knight_powercells.Add(new GridCoordinate(5,1));
			tablet_knight_powercells.Add(new GridCoordinate(4,3));
			tablet_knight_powercells.Add(new GridCoordinate(5,2));
			tablet_knight_longarms = new List<GridCoordinate>();
			tablet_knight_longarms.Add(new GridCoordinate(0,2));
			tablet_knight_longarms.Add(new GridCoordinate(0,3));
			tablet_knight_longarms.Add(new GridCoordinate(1,2));
			tablet_knight_longarms.Add(new GridCoordinate(1,3));
			tablet_knight_longarms.Add(new GridCoordinate(2,2));
			tablet_knight_longarms.Add(new GridCoordinate(2,3));

			phone_crosshair_centres = new List<GridCoordinate>();
			phone_crosshair_centres.Add(new GridCoordinate(1,2));
			phone_crosshair_centres.Add(new GridCoordinate(1,3));
			phone_crosshair_centres.Add(new GridCoordinate(2,2));
			phone_crosshair_centres.Add(new GridCoordinate(2,3));

			tablet_crosshair_centres = new List<GridCoordinate>();
			tablet_crosshair_centres.Add(new GridCoordinate(2,1));
			tablet_crosshair_centres.Add(new GridCoordinate(3,1));
			tablet_crosshair_centres.Add(new GridCoordinate(2,2));
			tablet_crosshair_centres.Add(new GridCoordinate(3,2));

			phone_zigzag_centres = new List<GridCoordinate>();
			phone_zigzag_centres.Add(new GridCoordinate(1,2));
			phone_zigzag_centres.Add(new GridCoordinate(2,2));
			phone_zigzag_centres.Add(new GridCoordinate(1,3));
			phone_zigzag_centres.Add(new GridCoordinate(2,3));

			tablet_zigzag_centres = new List<GridCoordinate>();
			tablet_zigzag_centres.Add(new GridCoordinate(2,2));
			tablet_zigzag_centres.Add(new GridCoordinate(3,1));
			tablet_zigzag_centres.Add(new GridCoordinate(3,2));
			tablet_zigzag_centres.Add(new GridCoordinate(2,1));
		}

		/// <summary>
		/// Opening bias for a move in the range -1 to 1, chosen by board layout through its hash;
		/// an unknown hash only gets the tile-change bonus. distance counts moves already played,
		/// and previousMove is read only when distance is above zero.
		/// </summary>
		public float playValue(int rank, int boardHash, int distance, Move thisMove, Move previousMove) {
			// Two hashes map to the square layout and share one set of lists.
			bool is_square = ( boardHash == 4195458 || boardHash == 4784256);
			bool is_p_knight = (boardHash == 5243012);
			bool is_t_knight = (boardHash == 1131664);
			bool is_p_cross = (boardHash == 8717441);
			bool is_t_cross = (boardHash == 3219592);
			bool is_p_zig = (boardHash == 8455298);
			bool is_t_zig = (boardHash == 5316736);

			bool isPuller = (thisMove.tile == TileType.Puller);
			bool isStraight = (thisMove.tile == TileType.Straight);
			bool isPusher = (thisMove.tile == TileType.Pusher);
			bool isDiagonal = (thisMove.tile == TileType.Diagonal);

			GridCoordinate thisGC = new GridCoordinate(thisMove.x, thisMove.y);
			GridCoordinate previousGC = new GridCoordinate(-1,-1);
			// previousGC stays (-1,-1) on the first move so it matches no listed cell.
			if(distance > 0) {
				previousGC.column = previousMove.x;
				previousGC.row = previousMove.y;
			}

			float ret = 0.0F;

			// previousMove.tile is read even at distance 0, so a previous move must always be
			// passed in.
			if(thisMove.tile != previousMove.tile)
				ret += 0.025F;
		
			if(is_square) {
				bool isSqCorner = GCListContains(square_corners, thisGC);
				bool isSqEdge = GCListContains (square_edges, thisGC);
				bool isSqCentre = GCListContains (square_centres, thisGC);
				bool prevCorner = false;

				if(distance > 0) {
					prevCorner = GCListContains (square_corners, previousGC);
				}

				if(isSqCorner)
					ret -= 0.100F;
				if(isSqEdge)
					ret -= 0.050F;
				if(isSqCentre)
					ret += 0.300F;

				// Before move 6 pullers lose 0.2, and by move 4 another 0.2, so an early puller on
				// a corner nets -0.5 from these steps.
				if(distance < 6) {
					if(isPuller)
						ret -= 0.2F;

					if(isPusher && isSqCentre)
						ret += 0.5F;
					// Example: straight on a corner at rank 6 after the previous straight on a
					// corner gives -0.1 + 0.5 + 0.25 + 0.35 = 1.0 before the tile-change bonus,
					// which the clamp holds at 1.0.
					if(isSqCorner && isStraight) {
						ret += 0.5F;
						if(rank >= 6)
							ret += 0.25F;
						if(prevCorner && previousMove.tile == TileType.Straight && (rank > 3)) {
							ret += 0.35F;
						}
					}

					if(distance <= 4) {
						if(isPuller)
							ret -= 0.2F;
						if(isDiagonal)
							ret -= 0.2F;
						if(isPusher)
							ret += 0.2F;
					}
				}

				if(distance > 12) {
					if(isPuller)
						ret += 0.2F; // Put a 'puller' in a position it can't be moved out of?
				}
			}

			// Long-arm, supercell and powercell tests can all hit one cell; their adjustments add
			// up.
			if(is_p_knight || is_t_knight) {// The Knight's Move
				bool isLongArm = GCListContains( (
					is_p_knight ? phone_knight_longarms: tablet_knight_longarms), thisGC );
				bool isSupCell = GCListContains( (
					is_p_knight ? phone_knight_supercells : tablet_knight_supercells), thisGC );
				bool isPowCell = GCListContains( (
					is_p_knight ? phone_knight_powercells : tablet_knight_powercells), thisGC );

				if(isSupCell) {
					ret -= 0.1F;
					if(isPusher)
						ret += 0.4F;
				}
				if(isPowCell) {
					ret += 0.2F;
					if(isPusher)
						ret += 0.2F;
					if(isPuller)
						ret -= 0.2F;
				}
				if(isLongArm) {
					if(isPuller)
						ret += 0.1F;
					if(isStraight)
						ret -= 0.2F;
					if(isDiagonal)
						ret += 0.2F;
				}
			}
			if(is_p_cross || is_t_cross) {
				bool isCrossCell = GCListContains( (
					is_p_cross ? phone_crosshair_centres: tablet_crosshair_centres), thisGC );

				if(isCrossCell) {
					ret += 0.4F;
					if(isPusher)
						ret += 0.6F;
					if(isPuller)
						ret -= 0.5F;
					if(distance < 6)
						ret += 0.2F;
				}
			}
			if(is_p_zig || is_t_zig) {
				bool isZigCell = GCListContains( (
					is_p_zig ? phone_zigzag_centres: tablet_zigzag_centres), thisGC );

				if(isZigCell) {
					ret += 0.2F;
					if(isPusher)
						ret += 0.4F;
					if(isPuller)
						ret -= 0.3F;
					if(distance < 6)
						ret += 0.2F;
				}
			}

			// Clamp keeps stacked bonuses inside -1 to 1; a centre pusher on a crosshair board
			// early reaches 1.2 and is cut to 1.0.
			if(ret < -1.0F)
				ret = -1.0F;
			if(ret > 1.0F)
				ret = 1.0F;
			return ret;
		}

		/// <summary>
		/// Compares fields one by one rather than relying on any equality defined on
		/// GridCoordinate.
		/// </summary>
		private bool GCListContains(List<GridCoordinate> gcList, GridCoordinate gc) {

			foreach(GridCoordinate listgc in gcList) {
				if(listgc.column == gc.column && listgc.row == gc.row) {
					return true;
				}
			}
			return false;
		}
	}
}
