/*
 * Handler signature taking a sender and an AnnotationCommandEventArgs.
 */
namespace DravoTec.WinForms.Annotation
{
	public delegate void AnnotationCommandEventHandler (object sender, AnnotationCommandEventArgs e);
}
