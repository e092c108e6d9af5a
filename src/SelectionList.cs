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

		internal void ApplyPosition (int left, int top, bool drawSelections, bool drawEditTags)
		{
			foreach (AnnotationObject annotation in this)
				annotation.MoveByCommit (left, top, drawSelections, drawEditTags);
		}

		internal void DrawAll (IGraphicsEx graphics)
		{
			foreach (AnnotationObject annotation in this)
				annotation.PaintObject (graphics);
		}

		internal void PaintAll (IGraphicsEx graphics)
		{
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

		internal void UpdateState (bool value, int pos)
		{
			foreach (AnnotationObject annotation in this)
				annotation.FlipInPlane (value, pos);
		}

		internal void ProcessPointer (bool value, Point atMousePoint)
		{
			foreach (AnnotationObject annotation in this)
				annotation.RotateAroundPoint (value, atMousePoint);
		}

		internal void HitTestAll (int top, int left, bool select, HitFlag hitResults)
		{
			foreach (AnnotationObject annotation in this)
				annotation.ResizeByHandle (top, left, select, hitResults);
		}

		internal void AttachAll (AttachMode attachMode)
		{
			foreach (AnnotationObject annotation in this)
				annotation.SetAttachMode (attachMode);
		}

		#endregion
	}
}
