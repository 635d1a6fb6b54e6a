/*
 * A plain record of one finished game: board hash, rank, side, win margin and the turn sequence.
 * The turn array is kept by reference, not copied.
 */
namespace Mijnlieff.Model {
	
	public class GameDump {
		public int rank;
		public bool light;
		public int winMargin;
		public int boardHash;
		public ushort[] turnList;

		public GameDump(
			int a_boardHash, int a_rank, int a_light, int a_winMargin, ushort[] a_turnList) {

			rank = a_rank;
			// Only 1 sets light to true, and any other value gives false.
			light = (a_light == 1);
			winMargin = a_winMargin;
			boardHash = a_boardHash;
			turnList = a_turnList;
		}
	}
}
