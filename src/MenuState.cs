/*
 * Internal menu state: none, allow move or allow modify.
 */
namespace DravoTec.WinForms.Annotation
{
	internal enum MenuState
	{
		None,
		AllowMove,
		AllowModify,
	}
}
