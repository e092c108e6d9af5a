/*
 * Annotation object kinds, numbered from None (0) to Polygon (9).
 */
namespace DravoTec.WinForms.Annotation
{
	public enum ObjType
	{
		None = 0,
		Rect = 1,
		Circle = 2,
		Arrow = 3,
		Arc = 4,
		Picture = 5,
		Text = 6,
		Balloon = 7,
		Group = 8,
		Polygon = 9
	}
}
