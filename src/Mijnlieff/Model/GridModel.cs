/*
 * Models the board as a sparse array of cells, where only cells covered by a 2x2 board from the
 * tray layout exist. It also holds the two colour stacks of tiles. GameModel places tiles through
 * AddTile and scores them through GetLinesIntersecting. The AI reads the board as integer codes
 * from GetAIGridState. Serialize writes the existing cells in row-major order, and Deserialize
 * depends on SetLayout recreating exactly those cells so it can read them back in the same order.
 */
using System;
using System.Collections.Generic;

namespace Mijnlieff.Model
{
	public class GridModel
	{
		#region privat
		#region variabler
		/// <summary>
		/// Indexed [column, row]. An entry stays null where no board covers the position.
		/// </summary>
		CellModel[,] grid;
		private int columns;
		private int rows;
		#endregion

		/*
		 *  AI Grid Colourings:
		 *  
		 *  -1 No Tile
		 *  0  Empty
		 *  1  Light
		 *  2 Dark
		 *  		
		 */

		int[,] aiGrid = new int[8,8];
		/// <summary>
		/// Indexed by TileColour, Light and Dark.
		/// </summary>
		public TileStackModel[] stackArray = new TileStackModel[2];
		public TrayLayout trayLayout;
		#endregion

		#region publik
		#region funktioner
		public GridModel()
		{
			stackArray[(int)TileColour.Light] = new TileStackModel();
			stackArray[(int)TileColour.Dark] = new TileStackModel();
		}

		public GridModel(int a_columns, int a_rows)
			:this()
		{
			Initialise(a_columns, a_rows);
		}

		/// <summary>
		/// aiGrid is a fixed 8x8 array, so columns and rows are assumed not to exceed 8. Positions
		/// outside the grid are coded -1.
		/// </summary>
		private void Initialise(int a_columns, int a_rows)
		{
			grid = new CellModel[a_columns,a_rows];
			columns = a_columns;
			rows = a_rows;

			for (int j = 0; j < 8; j++)
			{
				for (int i = 0; i < 8; i++)
				{
					aiGrid[i,j] = ((i < columns) && (j < rows)) ? 0 : -1;
				}
			}

			stackArray[(int)TileColour.Light].Initialise(TileColour.Light);
			stackArray[(int)TileColour.Dark].Initialise(TileColour.Dark);
		}

		public int Columns { get { return columns; } }
		public int Rows { get { return rows; } }

		public void SetLayout (TrayLayout a_layout)
		{
			trayLayout = a_layout;

			foreach (GridCoordinate gc in trayLayout.boardOriginList)
			{
				AddBoard(gc);
			}
		}

		void AddBoard(GridCoordinate a_origin)
		{
			AddBoard(a_origin.column, a_origin.row);
		}

		/// <summary>
		/// Each board fills a 2x2 block from its origin, so the origin must lie at least one column
		/// and one row inside the far edges. Example: on a 4x4 grid, origin (3,0) throws because 3
		/// &gt;= 3.
		/// </summary>
		void AddBoard(int a_originCol, int a_originRow)
		{
			if (a_originCol >= (columns - 1) || a_originRow >= (rows - 1))
			{
				SELROZA.ZalvaRa.LogError("AddBoard: board(" + a_originCol + "," + a_originRow +") out of range on " + columns + "x" + rows + "grid");
				throw new Exception("AddBoard: board(" + a_originCol + "," + a_originRow +") out of range on " + columns + "x" + rows + "grid");
			}

			grid[a_originCol,a_originRow] = new CellModel(a_originCol,a_originRow);
			grid[a_originCol+1,a_originRow] = new CellModel(a_originCol+1,a_originRow);
			grid[a_originCol,a_originRow+1] = new CellModel(a_originCol,a_originRow+1);
			grid[a_originCol+1,a_originRow+1] = new CellModel(a_originCol+1,a_originRow+1);
		}

		public void AddTile(TileModel a_tile, GridCoordinate a_position)
		{
			grid[a_position.column, a_position.row].tile = a_tile;
		}

		public bool CellIsEmpty(int a_column, int a_row)
		{
			return (grid[a_column, a_row].tile == null);
		}

		public bool CellIsEmpty(GridCoordinate a_position)
		{
			return (grid[a_position.column, a_position.row].tile == null);
		}

		/// <summary>
		/// Returns null both for positions off the grid and for positions no board covers.
		/// GetLinesIntersecting relies on that. The GridCoordinate overload below does no bounds
		/// check.
		/// </summary>
		public CellModel GetCell(int a_column, int a_row)
		{
			if (a_column < 0 || a_column >= columns || a_row < 0 || a_row >= rows)
			{
				return null;
			}
			return grid[a_column, a_row];
		}
		
		public CellModel GetCell(GridCoordinate a_position)
		{
			return grid[a_position.column, a_position.row];
		}

		public void Print()
		{
			string line = string.Empty;
			for(int r = 0; r < rows; r++)
			{
				line += r + ": ";
				for(int c = 0; c < columns; c++)
				{
					if(grid[c, r] != null)
					{
						line += grid[c,r].Symbol;
					}
					else
					{
						line += "X";
					}
				}
				line += "\n";
			}
			UnityEngine.Debug.Log(line);
		}

		/// <summary>
		/// Every cell with a board is valid unless it lies off the edge rows and columns and has
		/// board cells on all four sides. Example: on a fully covered 4x4 grid, (1,1) is excluded
		/// and (0,1) is kept.
		/// </summary>
		public List<GridCoordinate> GetValidInitialMoveList()
		{
			List<GridCoordinate> ret = new List<GridCoordinate>();

			for (int row = 0; row < rows; row++)
			{
				for (int col = 0; col < columns; col++)
				{
					if (grid[col, row] != null)
					{
						bool valid = true;

						if (col > 0 && col < (columns-1) && row > 0 && row < (rows-1) &&
							grid[col, row-1] != null &&
						    grid[col-1, row] != null &&
						    grid[col+1, row] != null &&
						    grid[col, row+1] != null)
						{
							valid = false;
						}

						if (valid)
						{
							ret.Add(new GridCoordinate(col, row));
						}
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Rewrites and returns the same shared aiGrid array each time, so an earlier result
		/// changes on the next call.
		/// </summary>
		public int[,] GetAIGridState()
		{
			for (int j = 0; j < rows; j++)
			{
				for (int i = 0; i < columns; i++)
				{
					if (grid[i,j] != null)
					{
						aiGrid[i,j] = (grid[i, j].tile != null) ? (grid[i, j].tile.colour == TileColour.Light ? 1 : 2) : 0;
					}
					else
					{
						aiGrid[i,j] = -1;
					}
				}
			}
			
			return aiGrid;
		}

		/// <summary>
		/// The cell at a_coord must hold a tile. The four deltas cover horizontal, vertical and
		/// both diagonals. For each delta, the three windows of three cells that include a_coord
		/// (offsets -2, -1 and 0) are tested. Example: a light row at columns 0 to 3 with the tile
		/// placed at column 1 gives 2 lines, and the window starting at column -1 fails through
		/// GetCell returning null.
		/// </summary>
		public List<GridCoordinate[]> GetLinesIntersecting (GridCoordinate a_coord)
		{
			TileColour tileColour;
			tileColour = grid[a_coord.column, a_coord.row].tile.colour;

			List<GridCoordinate[]> ret = new List<GridCoordinate[]>();

			int[,] deltaList = new int[,]{
				{1,0},
				{1,1},
				{0,1},
				{-1,1},
			};



			for (int dindex = 0; dindex < deltaList.GetLength(0); dindex++)
			{
				int dx = deltaList[dindex, 0];
				int dy = deltaList[dindex, 1];
				for (int i = -2; i <= 0; i++)
				{
					bool success = true;
					for (int j = 0; j < 3; j++)
					{
						CellModel cm = GetCell(a_coord.column + dx*(i+j), a_coord.row + dy*(i+j));

						if (cm == null || cm.tile == null || 
						    cm.tile.colour != tileColour)
						{
							success = false;
							break;
						}
					}

					if (success)
					{
						GridCoordinate[] combo = new GridCoordinate[]
						{
							new GridCoordinate(a_coord.column + dx*i, a_coord.row + dy*i),
							new GridCoordinate(a_coord.column + dx*(i+1), a_coord.row + dy*(i+1)),
							new GridCoordinate(a_coord.column + dx*(i+2), a_coord.row + dy*(i+2)),
						};
						ret.Add(combo);
					}
				}
			}

			return ret;
		}

		public Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> ret = new Dictionary<string, object>();
			ret.Add("c", columns);
			ret.Add("r", rows);

			List<object> l = new List<object>();
			for (int row = 0; row < rows; row++)
			{
				for (int col = 0; col < columns; col++)
				{
					if (grid[col, row] != null)
					{
						l.Add(grid[col, row].Serialize());
					}
				}
			}
			ret.Add("cells", l);

			// Written after the cells, but Deserialize must apply the layout first so that the
			// cells exist before their values are read.
			ret.Add("boards", trayLayout.Serialize());

			List<object> stackList = new List<object>();
			stackList.Add(stackArray[(int)TileColour.Light].Serialize());
			stackList.Add(stackArray[(int)TileColour.Dark].Serialize());
			ret.Add("stacks", stackList);

			return ret;
		}

		public bool Deserialize(object a_obj)
		{
			Dictionary<string, object> d_obj = (Dictionary<string,object>)a_obj;

			// Initialise also resets both stacks, so the stacks are read back last.
			Initialise((int)(Int64)d_obj["c"], (int)(Int64)d_obj["r"]);

			TrayLayout tl = new TrayLayout();
			tl.Deserialize(d_obj["boards"]);
			SetLayout(tl);

			List<object> l = (List<object>)(d_obj)["cells"]; 
			IEnumerator<object> e = l.GetEnumerator();
			for (int row = 0; row < rows; row++)
			{
				for (int col = 0; col < columns; col++)
				{
					if (grid[col, row] != null)
					{
						e.MoveNext();
						grid[col, row].Deserialize((string) e.Current);
					}
				}
			}

			List<object> stackList = (List<object>)d_obj["stacks"];
			stackArray[(int)TileColour.Light].Deserialize(stackList[(int)TileColour.Light]);
			stackArray[(int)TileColour.Dark].Deserialize(stackList[(int)TileColour.Dark]);

			return true;
		}

		public bool isSquare()
		{
			// Each shape test compares the layout's hash code against two fixed values, so it
			// depends on TrayLayout.GetHashCode staying the same.
			int tlHash = trayLayout.GetHashCode();
			return (tlHash == 4195458 || tlHash == 4784256);
		}

		public bool isZigZag()
		{
			int tlHash = trayLayout.GetHashCode();
			return (tlHash == 8455298 || tlHash == 5316736);
		}

		public bool isSlant()
		{
			int tlHash = trayLayout.GetHashCode();
			return (tlHash == 6325378 || tlHash == 5050496);
		}

		public bool isTee()
		{
			int tlHash = trayLayout.GetHashCode();
			return (tlHash == 4334722 || tlHash == 4735104);
		}

		public bool isCrosshair()
		{
			int tlHash = trayLayout.GetHashCode();
			return (tlHash == 8717441 || tlHash == 3219592);
		}

		public bool isKnight()
		{
			int tlHash = trayLayout.GetHashCode();
			return (tlHash == 9044992 || tlHash == 1131664);
		}
		#endregion
		#endregion
	}
}
