/*
 * Supplies a rectangle annotation that paints itself by normalizing its bounding rectangle and
 * passing the result to the graphics wrapper's rectangle call.
 */
using System.Drawing;
using SoftwareFX.WinForms.Internal;
using DravoTec.WinForms;
using System.Drawing.Imaging;

namespace DravoTec.WinForms.Annotation {
	/// <summary>
	/// Annotation rectangle
	/// </summary>
    public sealed class AnnotationRectangle: AnnotationObject
    {
        /// <summary>
        /// Annotation class name
        /// </summary>
        protected override string Class
        {
            get 
            {
                // The returned name is the shortened "AnnotationRect", not the type name, so
                // anything matching on this string must use that form.
                return "AnnotationRect";
            }
        }

        /// <summary>
        /// Paint internal
        /// </summary>
        protected override void IntPaint(IGraphicsEx gx, Brush brush, Pen pen, bool hitTest, Rectangle r)
        {
            Rectangle r1=NormalizeRect(r);
            gx.PaintRectangle(brush,pen, r1.X,r1.Y,r1.Width,r1.Height);
        }        
    }
}
