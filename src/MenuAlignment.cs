/*
 * Three internal menu alignment choices, numbered 0 to 2.
 */
namespace DravoTec.WinForms.Annotation
{
	internal enum MenuAlignment
	{
		Left,
		Center2,
		Right,
	}
}
