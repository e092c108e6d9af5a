/*
 * Handler signature taking a sender and an AnnotationEventArgs.
 */
namespace DravoTec.WinForms.Annotation
{
	public delegate void AnnotationEventHandler(object sender, AnnotationEventArgs e);
}
