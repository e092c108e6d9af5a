/*
 * Keeps the current selection of annotations and applies one operation to each of them in turn,
 * such as moving, resizing, flipping, rotating, painting or setting an attribute. Reading an
 * attribute looks at the first item only, while writing sets it on every item, so after a write
 * every selected item reports the same value.
 */
namespace DravoTec.WinForms.Annotation
{
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;
    using System.Security;

    using DravoTec.WinForms.Internal;
    using DravoTec.WinForms.SerializerCore;

	public class SelectionList : AnnotationListBase
	{
		#region Internal Methods

		public SelectionList (Annotations annotations) : base (annotations)
		{
		}

		internal void RefreshAll ()
		{
			foreach (AnnotationObject annotation in this)
				annotation.InvalidateWindow ();
		}

		internal object GetAttributeValue (StdAttr attribute, int pos)
		{
			// Only first item in list is considered in query
            AnnotationObject annotation = this[0];
            return annotation.GetAttribute(attribute, pos);
		}

		internal void SetAttributeValue (StdAttr attribute, int pos, object value)
		{
			foreach (AnnotationObject annotation in this)
				annotation.SetAttribute (attribute, pos, value);
		}

		internal void AssignExternalUIObject (IHitTestElement element)
		{
			foreach (AnnotationObject annotation in this) 
			{
				annotation.ExternalUIObject = element;
			}
		}

		internal Rectangle GetVisibleBounds ()
		{
			// Bounds start empty, and the first visible item's rectangle is taken as is rather
			// than unioned, because unioning with Empty at (0,0) would stretch to the origin:
			// (10,10,5,5) would become (0,0,15,15). Hidden items are skipped, and Empty is
			// returned if none are visible.
			var bounds = Rectangle.Empty;
			foreach (AnnotationObject annotation in this) 
			{
				if (!annotation.Visible)
					continue;

				Rectangle annotBounds = annotation.Bounds;
				if (bounds.IsEmpty)
					bounds = annotBounds;
				else
					bounds = Rectangle.Union (bounds, annotBounds);
			}
			return bounds;
		}

		internal void MoveAll (int dx, int dy, bool commit, bool reAttach)
		{
			foreach (AnnotationObject annotation in this)
				annotation.MoveByCommit (dx, dy, commit, reAttach);
		}

		internal void DrawAll (IGraphicsEx graphics)
		{
			foreach (AnnotationObject annotation in this)
				annotation.PaintObject (graphics);
		}

		internal void DrawDragFeedback (IGraphicsEx graphics)
		{
			// A SecurityException from any item ends the loop quietly, so the remaining items draw
			// no feedback.
			try
			{
				foreach (AnnotationObject annotation in this) 
				{
					annotation.DrawDragFeedback (graphics);
				}
			}
			catch (SecurityException)
			{
			}
		}

		internal void FlipAll (bool horizontal, int position)
		{
			foreach (AnnotationObject annotation in this)
				annotation.FlipInPlane (horizontal, position);
		}

		/// <summary>
		/// Every item turns about the same center point, so the selection rotates as one group.
		/// </summary>
		internal void RotateAll (bool clockWise, Point center)
		{
			foreach (AnnotationObject annotation in this)
				annotation.RotateAroundPoint (clockWise, center);
		}

		internal void ResizeAll (int dx, int dy, bool commit, HitFlag handle)
		{
			foreach (AnnotationObject annotation in this)
				annotation.ResizeByHandle (dx, dy, commit, handle);
		}

		internal void AttachAll (AttachMode attachMode)
		{
			foreach (AnnotationObject annotation in this)
				annotation.SetAttachMode (attachMode);
		}

		#endregion
	}
}
