/*
 * Declares the five bubble colors, Red through Magenta, in MiniBubbles.
 */
namespace MiniBubbles
{
	public enum BubbleColor
	{
		Red,
		Green,
		Blue,
		Yellow,
		Magenta
	}
}
