/*
 * Describes how boards sit on a tray as a list of board origins, each board two cells wide and two
 * high, and derives the tray size from them. Six named standard layouts are built from coordinate
 * pairs. GetPortraitLayout returns a quarter-turned copy. Serialize and Deserialize convert the
 * origins to and from nested lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mijnlieff.Model
{
	public class TrayLayout
	{
		public string name;
		public int columns;
		public int rows;
		
		public List<GridCoordinate> boardOriginList = new List<GridCoordinate>();
		
		public TrayLayout()
		{
		}
		
	    private TrayLayout (string a_name, int a_columns, int a_rows)
		{
			name = a_name;
			columns = a_columns;
			rows = a_rows;
		}
		
		public TrayLayout (string a_name, int[,] originArray)
		{
			name = a_name;
			Load (originArray);
		}

		public static TrayLayout[] standardLayoutArray = new TrayLayout[]
		{
			new TrayLayout ("Square", new int[,] { {0,0}, {2,0}, {0,2}, {2,2} }),
			new TrayLayout ("Slant", new int[,] { {0,0}, {2,0}, {1,2}, {3,2} }),
			new TrayLayout ("Tee", new int[,] { {0,0}, {2,0}, {4,0}, {2,2} }),
			new TrayLayout ("ZigZag", new int[,] { {0,0}, {2,0}, {2,2}, {4,2} }),
			new TrayLayout ("Crosshair", new int[,] { {0,1}, {2,0}, {2,2}, {4,1} }),
			new TrayLayout ("Knight", new int[,] { {0,2}, {2,2}, {4,2}, {4,0} }),
		};
		
		public override string ToString ()
		{
			return "[" + columns + "x" + rows + "]";
		}
		
		private void Load (int[,] originArray)
		{
			columns = 0;
			rows = 0;
			for (int i = 0; i < originArray.GetLength(0); i++)
			{
				GridCoordinate o = new GridCoordinate (originArray[i,0], originArray[i,1]);
				boardOriginList.Add (o);

				// Each axis is the largest origin value plus the two cells of its board, so an
				// origin value of 4 gives a size of 6 on that axis.
				if (o.column + 2 > columns) 
					columns = o.column + 2;
				if (o.row + 2 > rows) 
					rows = o.row + 2;
			}
		}
		
		public TrayLayout GetPortraitLayout ()
		{
			// Columns and rows swap, and each new origin is built from rows - 2 - row and the old
			// column, so each two-cell board stays inside the turned tray.
			TrayLayout t = new TrayLayout (name, rows, columns);
			
			foreach (GridCoordinate o in boardOriginList)
			{
				GridCoordinate o2 = new GridCoordinate (rows - 2 - o.row, o.column);
				t.boardOriginList.Add (o2);
				Debug.Log ("GetPortraitLayout: " + o + " -> " + o2);
			}					
			
			return t;
		}
		
		public object Serialize ()
		{
			List<object> list = new List<object>();
			foreach (GridCoordinate o in boardOriginList)
			{
				list.Add (o.Serialize ());
			}
			return list;
		}
		
		public bool Deserialize (object a_obj)
		{
			columns = 0;
			rows = 0;
			
			// Expects a list of two-element lists of longs. The origins are added to
			// boardOriginList, and the size is recomputed from these pairs alone.
			List<object> list = (List<object>)a_obj;
			foreach (object obj in list)
			{
				List<object> pair = (List<object>)obj;
				GridCoordinate o = new GridCoordinate ((int)(long)pair[0], (int)(long)pair[1]);
				boardOriginList.Add (o);

				if (o.column + 2 > columns) 
					columns = o.column + 2;
				if (o.row + 2 > rows) 
					rows = o.row + 2;
			}
			
			return true;
		}
		
		/// <summary>
		/// Packs the first four origins into 3 bits each for column and row, at a 6-bit stride. At
		/// least four origins are needed, and values must stay below 8 to avoid overlap. For
		/// example, an origin at column 2, row 2 in slot 3 adds 2&lt;&lt;18 | 2&lt;&lt;21.
		/// </summary>
		public override int GetHashCode ()
		{
			int r = 0;
			for (int i = 0; i < 4; i++)
			{
				r |= boardOriginList[i].column << (i*6);
				r |= boardOriginList[i].row << (i*6 + 3);
			}
			return r;  // 23 bits in use
		}
	}
}
