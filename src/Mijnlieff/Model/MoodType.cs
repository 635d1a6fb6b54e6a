/*
 * Enum of moods; Normal is first, so it is the default value zero.
 */
namespace Mijnlieff.Model
{
	public enum MoodType
	{
		Normal,
		Happy,
		Sad,
		Thinking,
		Bored,
		Cross,
		Panicked,
		Smug
	}
}
