/*
 * Attach modes: none, point or elastic, with None as zero.
 */
namespace DravoTec.WinForms.Annotation
{
	public enum AttachMode
	{
		None,
		Point,
		Elastic
	}
}
