/*
 * Enums for instructions given to AI work and for its progress states.
 */
namespace Mijnlieff.Model.AI
{
	public enum WorkingInstruction
	{
		Continue,
		BeQuick,
		ReturnBestNow
	}

	public enum WorkingState
	{
		None,
		Working,
		Finished
	}
}
