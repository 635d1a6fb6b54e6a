/*
 * Playback direction and enable or disable conditions; reverse and forward values share their
 * signs across the enums.
 */
namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1
	}

	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1
	}

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1
	}
}
