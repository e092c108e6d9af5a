/*
 * Names the four balloon tail corners, clockwise from top-left.
 */
namespace DravoTec.WinForms.Annotation
{
	public enum BalloonTailCorner
	{
		TopLeft,
		TopRight,
		BottomRight,
		BottomLeft
	}
}
