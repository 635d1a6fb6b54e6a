/*
 * Records a finished game against a viking as a packed turn list, together with the viking's rank,
 * its colour, the win margin and the board layout. IsMatchingGame checks whether a game in
 * progress is a prefix of this record. Serialize and Deserialize convert the record to and from a
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace Mijnlieff.Model {
	public class StoredGame
	{
		public DateTime m_timestamp;
		public int m_vikingRank;
		public bool m_vikingLight;
		public int m_winMargin;
		public int m_boardLayout;
		public ushort[] m_turnList;
		public bool m_savedToServer;

		public StoredGame ()
		{
		}

		public StoredGame (int a_vikingRank, bool a_vikingLight, int a_winMargin, int a_boardLayout, ushort[] a_turnList)
		{
			m_turnList = a_turnList;
			m_timestamp = DateTime.UtcNow;
			m_vikingRank = a_vikingRank;
			m_vikingLight = a_vikingLight;
			m_winMargin = a_winMargin;
			m_boardLayout = a_boardLayout;
			m_savedToServer = false;
		}

		/// <summary>
		/// Matches when the layouts are equal, both turn lists are non-empty, and the current list
		/// is a prefix of the stored one. Example: stored {5,9,2} against current {5,9} matches.
		/// inverted is set when the viking played the other colour.
		/// </summary>
		public bool IsMatchingGame(int a_currentBoardLayout, bool a_currentVikingLight, ushort[] a_currentTurnList, out bool inverted)
		{
			inverted = false;

			if (a_currentBoardLayout != m_boardLayout)
			{
				return false;
			}

			int currentCount = a_currentTurnList.Length;
			int storedCount = m_turnList.Length;

			if (storedCount == 0 || currentCount == 0)
			{
				return false;
			}

			//Current game is longer than the stored one
			if (currentCount > storedCount)
			{
				return false;
			}

			for (int i = 0; i < currentCount; i++)
			{
				if (a_currentTurnList[i] != m_turnList[i])
				{
					return false;
				}
			}

			if (a_currentVikingLight != m_vikingLight)
			{
				inverted = true;
			}

			return true;
		}

		public object Serialize()
		{
			Dictionary <string, object> ret = new Dictionary<string, object>();
			// Only the date is written, so the time of day is lost on a round trip.
			ret.Add("t", m_timestamp.ToString("yyyy-MM-dd"));
			ret.Add("r", m_vikingRank);
			ret.Add("l", (m_vikingLight) ? 1 : 0);
			ret.Add("w", m_winMargin);
			ret.Add("b", m_boardLayout);
			ret.Add("s", (m_savedToServer) ? 1 : 0);


			List <object> tl = new List<object>();
			foreach (ushort ts in m_turnList)
			{
				tl.Add(ts);
			}
			ret.Add("tl", tl);

			return ret;
		}

		public bool Deserialize(object a_obj)
		{
			Dictionary<string, object> d_obj = (Dictionary<string,object>)a_obj;
			DateTime result;
			// A timestamp that cannot be parsed becomes DateTime.MinValue instead of failing the
			// load.
			if (DateTime.TryParse((string)d_obj["t"], out result) )
			{
				m_timestamp = result;
			}
			else
			{
				m_timestamp = DateTime.MinValue;
			}
			m_vikingRank = (int)(Int64)d_obj["r"];
			m_vikingLight = ((Int64)d_obj["l"] == 1);
			m_winMargin = (int)(Int64)d_obj["w"];
			m_boardLayout = (int)(Int64)d_obj["b"];

			List<object> tl = (List<object>)d_obj["tl"]; 
			m_turnList = new ushort[tl.Count];

			int j = 0;
			foreach (object ts in tl)
			{
				// Each entry arrives as a long and is cast down to ushort.
				m_turnList[j++] = (ushort)(Int64)ts;
			}

			// "s" is optional. When it is absent, m_savedToServer keeps its current value.
			if (d_obj.ContainsKey("s"))
			{
				m_savedToServer = ((Int64)d_obj["s"] == 1);
			}

			return true;
		}

	}
}
