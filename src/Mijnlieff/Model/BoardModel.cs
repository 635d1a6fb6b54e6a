/*
 * Records the grid coordinate where a board sits. Serialize returns only that origin's serialized
 * form.
 */
using System.Collections.Generic;

namespace Mijnlieff.Model {
	
	public class BoardModel {
		public GridCoordinate origin;
		
		public BoardModel(GridCoordinate a_origin) {
			origin = a_origin;
		}
		
		public BoardModel(int a_originColumn, int a_originRow) {
			origin.column = a_originColumn;
			origin.row = a_originRow;
		}

		public List<int> Serialize() {
			return origin.Serialize();
		}
	}
}
