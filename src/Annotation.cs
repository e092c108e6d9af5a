/*
 * Two annotation shapes are drawn inside a rectangle that may have a negative width or height. The
 * arrow is a straight line from the rectangle's top-left to its bottom-right, with optional custom
 * arrow caps. Its two endpoints serve as drag handles, and its bounds grow to make room for the
 * caps. The caps are tracked by a property manager, which takes part in the base class's nested
 * save, restore, dirty-tracking and persistence calls. The arc is a quarter ellipse whose quadrant
 * is picked from the signs of the rectangle's width and height.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using DravoTec.WinForms;
using SoftwareFX.WinForms.Internal;

namespace DravoTec.WinForms.Annotation
{
	/// 
	/// Arrow
	/// 
	public sealed class AnnotationArrow : AnnotationObject, IPropertyManagerContainer
	{
		/// <summary>
		/// Returned by HitTestHandles when the point falls in the square around the line's start,
		/// the rectangle's Left/Top corner; EndHandleHit is the same for the Right/Bottom corner.
		/// </summary>
		private const HitFlag StartHandleHit = (HitFlag)1350;
		private const HitFlag EndHandleHit = (HitFlag)2630;

		protected override string Class
		{
			get
			{
				return "AnnotationArrow";
			}
		}

		/// <summary>
		/// The caps are set on the pen passed in before drawing. Because Right and Bottom are
		/// X+Width and Y+Height, a negative width or height reverses the line's direction, and the
		/// start cap stays on the (Left, Top) end.
		/// </summary>
		protected override void IntPaint(IGraphicsEx gx, Brush brush, Pen pen, bool hitTest, Rectangle r)
		{
			if (this.startCap != null)
			{
				pen.CustomStartCap = this.startCap.fc;
			}
			if (this.endCap != null)
			{
				pen.CustomEndCap = this.endCap.fc;
			}
			gx.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
		}

		/// 
		/// Draw the object outline
		/// 
		internal override void DrawDragFeedback(IGraphicsEx gx)
		{
			gx.DrawLine(Pens.Black, this.ObjectRect.Left, this.ObjectRect.Top, this.ObjectRect.Right, this.ObjectRect.Bottom);
			// The outline is drawn straight in black, with no caps, and the window is then
			// invalidated.
			this.InvalidateWindow();
		}

		/// 
		/// Called during a hit testing operation.
		/// 
		/// The location to test
		internal override HitFlag HitTestHandles(Point point)
		{
			// Handles only respond when the arrow is visible, selected and modifiable.
			if (!this.VisibleFlag || !this.selected)
			{
				return HitFlag.NoHit;
			}
			if (!this.AllowModify)
			{
				return HitFlag.NoHit;
			}
			// Each handle is a square 2*HandleOffset wide, centred on an endpoint. For example,
			// with the start at (10,20) and HandleOffset 3, the square is (7,17,6,6). The start is
			// tested first, so it wins when the two squares overlap on a very short line.
			Rectangle handle = Rectangle.Empty;
			Rectangle bounds = this.ObjectRect;
			handle.Y = bounds.Top - HandleOffset;
			handle.X = bounds.Left - HandleOffset;
			handle.Width = 2 * HandleOffset;
			handle.Height = 2 * HandleOffset;
			if (handle.Contains(point))
			{
				return StartHandleHit;
			}
			handle.Y = bounds.Bottom - HandleOffset;
			handle.X = bounds.Right - HandleOffset;
			handle.Width = 2 * HandleOffset;
			handle.Height = 2 * HandleOffset;
			if (handle.Contains(point))
			{
				return EndHandleHit;
			}
			return HitFlag.NoHit;
		}

		/// 
		/// Draw the selection handles
		/// 
		internal override void PaintSelection(IGraphicsEx gx)
		{
			// These squares must match the ones in HitTestHandles, so that what is drawn is what
			// is hit.
			System.Drawing.Rectangle rectangle = Rectangle.Empty;
			System.Drawing.Rectangle bounds = this.ObjectRect;
			rectangle.Y = bounds.Top - HandleOffset;
			rectangle.X = bounds.Left - HandleOffset;
			rectangle.Width = 2 * HandleOffset;
			rectangle.Height = 2 * HandleOffset;
			gx.PaintRectangle(Brushes.Black, null, rectangle);
			rectangle.Y = bounds.Bottom - HandleOffset;
			rectangle.X = bounds.Right - HandleOffset;
			rectangle.Width = 2 * HandleOffset;
			rectangle.Height = 2 * HandleOffset;
			gx.PaintRectangle(Brushes.Black, null, rectangle);
		}

		/// 
		/// Bounds
		/// 
		internal override Rectangle Bounds
		{
			get
			{
				// Each cap inflates every side by its own width and height, truncated to int, and
				// two caps add up. A single default 5x5 cap grows each side by 5.
				Rectangle bounds = base.Bounds;
				if (this.startCap != null)
				{
					bounds.Inflate((int)this.startCap.fc.Width, (int)this.startCap.fc.Height);
				}
				if (this.endCap != null)
				{
					bounds.Inflate((int)this.endCap.fc.Width, (int)this.endCap.fc.Height);
				}
				return bounds;
			}
		}

		private static class CapIndex
		{
			public const int Start = 0;
			public const int End = 1;
		}
		// Publicly-visible APIs

		/// 
		/// Create a new Arrow annotation object
		/// 
		public AnnotationArrow()
		{
			// By default there is no start cap and a filled 5x5 cap at the end.
			this.startCap = null;
			this.endCap = new SerializableArrowCap(new AdjustableArrowCap(5, 5, true));
		}

		/// 
		/// Arrow head at starting point
		/// 
		public AdjustableArrowCap StartCap
		{
			get
			{
				return (this.startCap == null) ? null : this.startCap.fc;
			}
			set
			{
				// The new value is wrapped in a SerializableArrowCap, or null is passed, and sent
				// through the property manager under its index. The field keeps whatever Set
				// returns.
				this.startCap = this.propertyManager.Set<SerializableArrowCap>((value == null) ? null : new SerializableArrowCap(value), CapIndex.Start);
			}
		}

		/// 
		/// Arrow head at ending point
		/// 
		public AdjustableArrowCap EndCap
		{
			get
			{
				return (this.endCap == null) ? null : this.endCap.fc;
			}
			set
			{
				this.endCap = this.propertyManager.Set<SerializableArrowCap>((value == null) ? null : new SerializableArrowCap(value), CapIndex.End);
			}
		}

		// Internal implementation

		private PropertyManager.ContainerCollection GetContainers()
		{
			return null;
		}

		#region Serialization

		[CLSCompliant(false)]
		protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			// This object's manager state is written at the current level and index before the
			// base class writes at level+1. RestorePropertyManagers reads them back in the same
			// order, so the two must change together. The out flags from the base are then ORed
			// with this manager's own.
			this.propertyManager.SaveState(savedPropertyManagers, level, index);
			base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
			isAnyPropertySet |= this.propertyManager.IsAnySet;
			isAnyPropertyDirty |= this.propertyManager.IsAnyDirty;
		}

		[CLSCompliant(false)]
		protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
		{
			this.propertyManager.RestoreFromState(savedPropertyManagers, level, index);
			base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
		}

		protected override void ResetDirty()
		{
			base.ResetDirty();
			this.propertyManager.ResetDirty();
		}

		protected override void MakeSetDirty()
		{
			base.MakeSetDirty();
			this.propertyManager.MakeSetDirty();
		}

		[CLSCompliant(false)]
		protected override void Save(IPersistWriter writer)
		{
			base.Save(writer);
			this.propertyManager.Save(writer);
			writer.WriteObject("StartCap", this.startCap, typeof(SerializableArrowCap));
			writer.WriteObject("EndCap", this.endCap, typeof(SerializableArrowCap));
		}

		[CLSCompliant(false)]
		protected override void Load(IPersistReader reader)
		{
			base.Load(reader);
			this.propertyManager.Load(reader);
			// Without the Node style, a cap that is not found in the reader is cleared to null,
			// and this includes a cap the manager says not to serialize. With Node, the current
			// cap is kept.
			bool clearMissing = (reader.Style & PersistStyles.Node) == 0;
			bool found = false;
			if (this.propertyManager.ShouldSerialize(reader, CapIndex.Start))
			{
				SerializableArrowCap loadedStart = (SerializableArrowCap)reader.ReadObject("StartCap", this.startCap, typeof(SerializableArrowCap), out found);
				if (found)
				{
					this.startCap = loadedStart;
				}
			}
			if (clearMissing && !found)
			{
				this.startCap = null;
			}
			// found is reset so that the start cap's result cannot keep the end cap from being
			// cleared.
			found = false;
			if (this.propertyManager.ShouldSerialize(reader, CapIndex.End))
			{
				SerializableArrowCap loadedEnd = (SerializableArrowCap)reader.ReadObject("EndCap", this.endCap, typeof(SerializableArrowCap), out found);
				if (found)
				{
					this.endCap = loadedEnd;
				}
			}
			if (clearMissing && !found)
			{
				this.endCap = null;
			}
		}
		#endregion
		#region Private members

		/// <summary>
		/// The order of these names matches the CapIndex values passed to the PropertyManager. The
		/// static constructor fills them before any instance field initializer uses them.
		/// </summary>
		static readonly string[] propertyNames;
		static AnnotationArrow()
		{
			propertyNames = new string[]
			{
				"StartCap",
				"EndCap"
			};
		}
		SerializableArrowCap startCap;
		SerializableArrowCap endCap;
		PropertyManager propertyManager = new PropertyManager(propertyNames, new int[]
		{
			CapIndex.Start,
			CapIndex.End
		});
		#endregion
	}

	/// 
	/// Arc
	/// 
	public sealed class AnnotationArc : AnnotationObject
	{
		protected override string Class
		{
			get
			{
				return "AnnotationArc";
			}
		}

		protected override void IntPaint(IGraphicsEx gx, Brush brush, Pen pen, bool hitTest, Rectangle r)
		{
			double startAngle = 90.0;
			if (LineClipper.IsDegenerate(r))
			{
				return;
			}
			// The normalized rectangle is doubled, then shifted so the ellipse's centre sits on a
			// corner and the 90-degree sweep covers the original area. For example, a normalized
			// (0,0,10,20) with positive width and height becomes (0,-20,20,40), centred at (10,0).
			// The sweep from 90 to 180 degrees runs from (10,20) to (0,0).
			Rectangle arcRect = NormalizeRect(r);
			int width = arcRect.Width;
			int height = arcRect.Height;
			arcRect.Width = 2 * width;
			arcRect.Height = 2 * height;
			if (r.Width >= 0)
			{
				if (r.Height >= 0)
				{
					arcRect.Y -= height;
				}
				else
				{
					startAngle = 180.0;
				}
			}
			else
			{
				arcRect.X -= width;
				if (r.Height >= 0)
				{
					arcRect.Y -= height;
					startAngle = 0.0;
				}
				else
				{
					startAngle = 270.0;
				}
			}
			// A non-transparent colour fills the quarter as a pie wedge; otherwise only the arc
			// line is drawn.
			if (this.color != Color.Transparent)
			{
				gx.PaintPie(brush, pen, arcRect, startAngle, 90.0);
				return;
			}
			gx.DrawArc(pen, arcRect.X, arcRect.Y, arcRect.Width, arcRect.Height, startAngle, 90.0);
		}

		/// 
		/// Rotate the annotation with the direction inverted
		/// 
		internal override void RotateAroundPoint(bool clockwise, Point center)
		{
			base.RotateAroundPoint(!clockwise, center);
		}
	}
}
