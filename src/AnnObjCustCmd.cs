/*
 * Custom object commands; right-click is the only one defined.
 */
namespace DravoTec.WinForms.Annotation
{
	public enum AnnObjCustCmd
	{
		RightClick
	}
}
