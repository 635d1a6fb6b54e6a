/*
 * One board cell: its position and an optional tile, with a text round trip through Serialize and
 * Deserialize.
 */
namespace Mijnlieff.Model {
	
	public class CellModel {
		
		public GridCoordinate	 position;
		public TileModel				tile;
		
		public CellModel(int a_col, int a_row) {
			position.column = a_col;
			position.row = a_row;
			tile = null;
		}

		public string Symbol {
			get {
				return null==tile?"_":"@";
			}
		}

		public string Serialize() {
			if(tile != null) {
				return tile.Serialize();
			} else {
				return string.Empty;
			}
		}

		public bool Deserialize(string a_str) {
			// Empty input leaves tile as it was and does not clear it. Any other input needs at
			// least two characters, colour then type.
			if(a_str != string.Empty) {
				TileColour tileColour = (a_str[0]=='^')?TileColour.Light:TileColour.Dark;

				TileType tileType = TileModel.GetTypeFromSymbol(a_str[1]);

				tile = new TileModel(tileColour, tileType);
			}

			return true;
		}
	}
}
