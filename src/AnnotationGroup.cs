/*
 * An annotation that groups other annotation objects, keeping them in a SelectionList stored in
 * the single "List" slot of its own PropertyManager. Most operations (paint, hit test, move, flip,
 * rotate, resize, owner change and attribute access) run the base behaviour for the group's
 * rectangle and then forward to the members through that list. The group's rectangle is the union
 * of member bounds: RecalcBounds builds it from the list's visible bounds, and AddObject widens it
 * one member at a time. Saving and loading go through the manager, and nested-property work puts
 * the base at index 0 and the list at index 1 on the next level.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.ComponentModel;
using SoftwareFX.WinForms;
using SoftwareFX.WinForms.Internal;

namespace DravoTec.WinForms.Annotation
{
	/// <exclude />
	public sealed class AnnotationGroup: AnnotationObject, IPropertyManagerContainer
	{
		internal SelectionList	Selection;
		private static readonly string[] groupNames =  new string[1] {"List"};
		/// <summary>
		/// Defaults.List is the slot index into groupNames, so the enum order must match that
		/// array.
		/// </summary>
		private PropertyManager Managers = new PropertyManager(groupNames, new int[0]);

		enum Defaults{List};

		public AnnotationGroup()
		{
			// Selection holds the value the manager returns, so the field and the managed slot
			// stay matched; Load reassigns it the same way through Set and Reset.
			Selection = Managers.Set<SelectionList>(new SelectionList(null), (int) Defaults.List);
		}

		public AnnotationGroup(AnnotationObject[] annotationObjects)
			: this() 
		{
			// Members are added in array order, and bounds are computed once after all of them are
			// in.
			for (int i = 0; i < annotationObjects.Length; i++)
				Selection.Add(annotationObjects[i]);
			RecalcBounds();
		}

		protected override string Class
		{
			get
			{
				return String.Empty;
			}
		}

		protected override void IntPaint(IGraphicsEx gx, Brush brush, Pen pen, bool hitTest, Rectangle r)
		{
		}

		internal override bool ResizeProportionally(Point newSize, Point oldSize)
		{
			// The non-short-circuit |= calls every member even after one returns true; the result
			// is true if the group or any member reported true.
			bool ok = base.ResizeProportionally(newSize, oldSize);
			foreach (AnnotationObject ann in Selection)
				ok |= ann.ResizeProportionally(newSize, oldSize);
			return ok;
		}

		internal override void ApplyPendingRect()
		{
			base.ApplyPendingRect();
			foreach (AnnotationObject ann in Selection)
				ann.ApplyPendingRect();
		}


		internal void AddObject(AnnotationObject ann)
		{
			Selection.Add(ann);
			Rectangle annbounds = ann.Bounds;
			if (annbounds.X < ObjectRect.X)
			{
				// Width is computed from the old X before X moves, keeping the right edge fixed.
				// Example: rect (10,10,20,20) plus member (5,15,10,10) gives X 5, Width 25; no
				// other edge grows, so the result is (5,10,25,20).
				ObjectRect.Width = ObjectRect.Right - annbounds.X;
				ObjectRect.X = annbounds.X;
			}
			if (annbounds.Right > ObjectRect.Right)
				ObjectRect.Width = annbounds.Right - ObjectRect.Left;
			if (annbounds.Y < ObjectRect.Y)
			{
				ObjectRect.Height = ObjectRect.Bottom - annbounds.Y;
				ObjectRect.Y = annbounds.Y;
			}
			if (annbounds.Bottom > ObjectRect.Bottom)
				ObjectRect.Height = annbounds.Bottom - ObjectRect.Top;
			// The grown rectangle is also copied into BoundsNormalized and StoredRect so all three
			// agree.
			BoundsNormalized = StoredRect = ObjectRect;
		}

		public AnnotationListBase List
		{
			get 
			{ 
				return Selection;
			}
		}

		public override Line Border
		{
			get 
			{ 
				return (Line) Selection.GetAttributeValue(StdAttr.Border, 0);
			}
			set 
			{
				Selection.SetAttributeValue(StdAttr.Border, 0, value);
			}
		}

		public override Color Color
		{
			get 
			{ 
				return (Color) Selection.GetAttributeValue(StdAttr.Color, 0);
			}
			set 
			{
				Selection.SetAttributeValue(StdAttr.Color, 0, value);
			}
		}

		public override HatchStyle Pattern
		{
			get 
			{ 
				return (HatchStyle) Selection.GetAttributeValue(StdAttr.Pattern, 0);
			}
			set 
			{
				Selection.SetAttributeValue(StdAttr.Pattern, 0, value);
			}
		}

		public override Link Link
		{
			get 
			{ 
				Link l = base.Link;
				// Reading Link has a side effect: the group's link is written into the list each
				// time.
				Selection.SetAttributeValue(StdAttr.Link, 0, l);
				return l;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never),Browsable(false)]
		public override DravoTec.WinForms.Internal.IHitTestElement ExternalUIObject
		{
			get 
			{ 
				return base.ExternalUIObject;
			}
			set
			{
				base.ExternalUIObject = value;
				// The UI object is passed on to the list as well as kept on the group.
				Selection.AssignExternalUIObject(value);
			}
		}



		internal override object GetAttribute(StdAttr attr, int index)
		{
			return Selection.GetAttributeValue(attr, index);
		}

		internal override void SetAttribute(StdAttr attr, int index, object value)
		{
			Selection.SetAttributeValue(attr, index, value);
		}


		internal override HitFlag HitTestPixels(Point ptHit)
		{
			HitFlag	hitFlag;

			if (VisibleFlag)
			{
				foreach (AnnotationObject ann in Selection)
				{
					// The first member in list order with a flag above zero wins; a hidden group
					// never reports a hit.
					if ((hitFlag = ann.HitTestPixels(ptHit)) > 0)
						return hitFlag;
				}
			}
			return HitFlag.NoHit;
		}

		internal override void PaintObject(IGraphicsEx gx)
		{
			// The previous CurrentObject is restored afterwards, and ReleaseObject runs even when
			// the group is hidden.
			object prevObj = gx.CurrentObject;

			gx.CurrentObject = this;
			if (VisibleFlag)
				Selection.DrawAll(gx);
			gx.ReleaseObject();
			gx.CurrentObject = prevObj;
		}

		internal override void DrawDragFeedback(IGraphicsEx gx)
		{
			if (VisibleFlag)
				Selection.DrawDragFeedback(gx);
		}

		internal override bool IsGroup()
		{
			return true;
		}

		internal override void MoveByCommit(int dx, int dy, bool commit, bool reAttach)
		{
			base.MoveByCommit(dx, dy, commit, reAttach);
			Selection.MoveAll(dx, dy, commit, reAttach);
		}

		internal override void ResizeBy(int dx, int dy, bool commit, HitFlag handle, bool reAttach)
		{
			// Only uncommitted resizes move the group's own rectangle; SetBoundsAndRefresh then
			// rescales the members to it.
			if (!commit)
				base.ResizeBy(dx, dy, commit, handle, reAttach);
			SetBoundsAndRefresh(ObjectRect, commit);
		}

		internal override void FlipInPlane(bool horizontal, int position)
		{
			base.FlipInPlane(horizontal, position);
			// -1 asks for a flip about the group's centre; position is the sum of two edges (twice
			// the centre), e.g. Top 10 and Bottom 50 give 60.
			if (position == -1)
			{
				Rectangle r = ObjectRect;
				if (horizontal)
					position = r.Top + r.Bottom;
				else
					position = r.Left + r.Right;
			}
			Selection.FlipAll(horizontal, position);
		}

		internal override void RotateAroundPoint(bool clockWise, Point center) 
		{
			if (center.IsEmpty) 
			{
				Rectangle r = ObjectRect;
				// An empty centre is replaced by the rectangle's midpoint with integer division:
				// Left 0 and Right 5 give X 2. It is fixed before the base call so the group and
				// its members turn about the same point.
				center.X = (r.Left + r.Right) / 2; center.Y = (r.Top + r.Bottom) / 2;
			}
			base.RotateAroundPoint(clockWise, center);
			Selection.RotateAll(clockWise, center);
		}

		internal override void SetBoundsAndRefresh(Rectangle newRect, bool commit)
		{
			Size orgSize = Size.Empty;
			Point orgPos = Point.Empty;
			Rectangle newR = Rectangle.Empty;
			// Position and Size are read before the base call changes them, because the member
			// mapping needs the old frame.
			Point prevPos = Position;
			Size  prevSize = Size;

			base.SetBoundsAndRefresh(newRect, commit);

			orgSize.Width = newRect.Right - newRect.Left;
			orgSize.Height = newRect.Bottom - newRect.Top;
			orgPos.X = newRect.Left;
			orgPos.Y = newRect.Top;
			foreach (AnnotationObject ann in Selection)
			{
				Rectangle oldR = ann.Rectangle;
				// Each member edge is mapped from the old frame to the new one. Example: old X 0,
				// width 100, new X 50, width 200, member spanning 10 to 30 gives X 70 and width
				// 40. Division truncates.
				newR.X = orgSize.Width * (oldR.Left - prevPos.X) / prevSize.Width + orgPos.X;
				newR.Width = orgSize.Width * (oldR.Right - prevPos.X) / prevSize.Width + orgPos.X - newR.X;
				newR.Y = orgSize.Height *(oldR.Top - prevPos.Y) / prevSize.Height + orgPos.Y;
				newR.Height = orgSize.Height *(oldR.Bottom - prevPos.Y) / prevSize.Height + orgPos.Y - newR.Y;
				ann.SetBoundsAndRefresh(newR, commit);
			}
		}

		internal override void SetOwner(Annotations anns)
		{
			base.SetOwner(anns);
			// The list and every member get the new owner along with the group.
			Selection.Annotations = anns;
			foreach (AnnotationObject ann in Selection)
				ann.SetOwner(anns);
		}

		public void RecalcBounds()
		{
			ObjectRect = Selection.GetVisibleBounds();
			CommitAttachedBounds();
		}

		private PropertyManager.ContainerCollection ContainerCollection()
		{
			PropertyManager.ContainerCollection col = new PropertyManager.ContainerCollection(1);
			col.Add(Selection, (int)Defaults.List);
			return col;
		}

		[CLSCompliant(false)]
		protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers,
			int level, int index, bool reverseOperations,
			out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			// The save order is group manager at (level,index), base at level+1 index 0, then the
			// list at level+1 index 1; RestorePropertyManagers reads them back in the same order.
			Managers.SaveState(savedPropertyManagers, level, index);
		
			base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, 
				reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);

			ContainerCollection().ResolveNestedProperties(
				ref Managers, savedPropertyManagers, level + 1, 1, reverseOperations,
				ref isAnyPropertySet, ref isAnyPropertyDirty);
		}

		[CLSCompliant(false)]
		protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers,
			int level, int index, bool reverseOperations)
		{
			Managers.RestoreFromState(savedPropertyManagers, level, index);
		
			base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
			ContainerCollection().RestorePropertyManagers(
				ref Managers, savedPropertyManagers, level + 1, 1, reverseOperations);
		}

		protected override void ResetDirty()
		{
			base.ResetDirty();
			ContainerCollection().ResetDirty(ref Managers);
		}

		protected override void MakeSetDirty()
		{
			base.MakeSetDirty();
			ContainerCollection().MakeSetDirty(ref Managers);
		}

		[CLSCompliant(false)]
		protected override void Save(IPersistWriter writer)
		{
			base.Save(writer);

			Managers.Save(writer);
			// The list is written only when the manager says its slot should be serialized.
			if (Managers.ShouldSerialize(writer, (int)Defaults.List))
				writer.WriteCollection("List", Selection, typeof (SelectionList), null);
		}

		[CLSCompliant(false)]
		protected override void Load(IPersistReader reader)
		{
			SelectionList saved = null;
			bool resolveParent;
			bool loaded = false;
			base.Load(reader);

			Managers.Load(reader);
			// resolveParent is true when the reader style lacks the Node flag; in that case, if no
			// list was loaded, the slot is reset and Selection takes the reset value.
			resolveParent = (reader.Style & PersistStyles.Node) == 0;
			if (Managers.ShouldSerialize(reader, (int)Defaults.List))
			{
				saved = (SelectionList) reader.ReadCollection("List", Selection, 
					typeof (SelectionList), null, out loaded);
				if (loaded)
					Selection = Managers.Set<SelectionList>(saved, (int)Defaults.List);
			}
			if (resolveParent && !loaded)
				Selection = Managers.Reset<SelectionList>((int)Defaults.List, null);
		}
	}
}
