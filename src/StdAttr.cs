/*
 * Standard attribute keys, including the border style and width.
 */
namespace DravoTec.WinForms.Annotation
{
	public enum StdAttr
	{
		Color,
		Border,
		BorderColor,
		BorderWidth,
		BorderStyle,
		Attach,
		Enable,
		Link,
		Visible,
		Pattern
	}
}
