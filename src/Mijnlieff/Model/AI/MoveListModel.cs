/*
 * A List of Move objects, adding ordering hooks to the standard list.
 */
using System.Collections.Generic;

namespace Mijnlieff.Model.AI {
	
	public class MoveListModel: List<Move> {

		public MoveListModel() {
		}

		public void BestCalculatedOrder() {
			
		}

		public void BestEstimatedOrder() {

		}
    }
}
