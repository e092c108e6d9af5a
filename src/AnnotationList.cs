/*
 * Keeps an ordered list of annotation objects for a container's plot, lays them out and paints
 * them, and drives mouse editing of them: hit testing, selection, drag-move and drag-resize,
 * grouping, z-order and clipboard copy/paste. A mouse gesture runs in order: HandleMouseMove
 * hit-tests and sets HitObject and HitState, then BeginMouseDrag starts capture, then further
 * HandleMouseMove calls draw uncommitted feedback, and HandleMouseUp or CommitMouseAction ends it.
 * ApplyAnchoredLayout compares the current paint rectangle and plot area with those recorded on
 * the previous pass to shift or stretch anchored objects. Save and Load persist those two recorded
 * rectangles.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Globalization;
using SoftwareFX.WinForms.Internal;
using DravoTec.WinForms.Internal;
using PropertyManager = SoftwareFX.WinForms.Internal.PropertyManager;

namespace DravoTec.WinForms.Annotation
{
	/// <summary>
	/// Provides a collection of annotation objects and their properties.
	/// </summary>
	public class AnnotationList : AnnotationListBase, IPersistable, IPropertyManagerContainer
	{
		/// <summary>
		/// Holds the same keys that Save writes and Load reads, so a change to a name here must be
		/// matched in both.
		/// </summary>
		static readonly string[] _PropertyNames = new string[] {
			"PaintRectangle",
			"DrawtRectangle",
		};

		/// <summary>
		/// Pairs each name with its index constant; Load passes these indexes to ShouldSerialize.
		/// </summary>
		PropertyManager _PropertySet = new PropertyManager(_PropertyNames, new int[] { PropertyIndexes.PaintRectangleIndex, PropertyIndexes.DrawRectangleIndex });
		/// <summary>
		/// Positions of the entries in _PropertyNames.
		/// </summary>
		static class PropertyIndexes
		{
			/// <summary>
			/// Nestable Property PaintRectangle index
			/// </summary>
			public const int PaintRectangleIndex = 0;
			
			/// <summary>
			/// Nestable Property DrawRectangle index
			/// </summary>
			public const int DrawRectangleIndex = 1;
			
		}

		/// <summary>
		/// The tool type chosen for drawing; when it is non-null, HandleMouseMove shows a cross
		/// cursor and skips hit testing, and an aborted drag deletes the selection instead of
		/// restoring it.
		/// </summary>
		internal Type ObjectType;
		/// <summary>
		/// Fill colour given to objects made by CreateObject; SetDisplayColor updates it.
		/// </summary>
		internal Color ObjectColor;
		internal Color BorderColor;
		/// <summary>
		/// Selection handles are painted only when this is true.
		/// </summary>
		internal bool EnableUI;
		/// <summary>
		/// Drag deltas are measured from this point rather than from LastPoint, so each move yields
		/// the total offset since the drag began.
		/// </summary>
		internal Point DragOrigin;
		internal Point LastPoint;
		/// <summary>
		/// Hit-test flags; the bits under HitFlag.Cursor index dmCursors.
		/// </summary>
		internal HitFlag HitState;
		internal AnnotationObject HitObject;
		internal SelectionList Selection;
		/// <summary>
		/// The single object in the activated state; SetActiveObject deactivates the previous one.
		/// </summary>
		internal AnnotationObject ActiveObject;
		internal AttachMode DefaultAttach;

		/// <summary>
		/// Union of the bounds of objects painted in the last layout pass with a non-empty
		/// rectangle.
		/// </summary>
		Rectangle dmObjectsBounds;
		/// <summary>
		/// Order matters: entries are indexed by HitState &amp; HitFlag.Cursor.
		/// </summary>
		Cursor[] dmCursors;
		/// <summary>
		/// Stays false when no move happened after BeginMouseDrag, in which case mouse-up is
		/// treated as a click.
		/// </summary>
		bool dmMouseMove;
		/// <summary>
		/// True between BeginMouseDrag and a successful CommitMouseAction.
		/// </summary>
		bool dmAnyCaptureMode;
		/// <summary>
		/// Plot area from the last after-paint pass, stored relative to the paint rectangle's
		/// origin.
		/// </summary>
		Rectangle dmLastDrawRect;
		Rectangle dmLastPaintRect;
		/// <summary>
		/// Position in the list of the object being laid out by ApplyAnchoredLayout.
		/// </summary>
		int dmCurrentObjectIndex;
		
		/// <summary>
		/// Instantiates a <see cref="AnnotationList"/> class, specifying the associated <see cref="Annotations"/> collection.
		/// </summary>
		public AnnotationList ( Annotations annotations ) : base( annotations )
		{
			ObjectColor = Color.Transparent;
			BorderColor = Color.Black;
			ActiveObject = null;
			HitObject = null;
			dmAnyCaptureMode = false;

			ObjectType = null;

			// Cursor order must match the HitFlag cursor values used as indexes.
			dmCursors = new Cursor [] {

				Cursors.Arrow,
				Cursors.SizeAll,
				Cursors.SizeWE,
				Cursors.SizeNS,
				Cursors.SizeNWSE,
				Cursors.SizeNESW,
				Cursors.Cross,
				Cursors.IBeam,
			};

			// Shares the collection with this list; the Annotations setter keeps both pointing at
			// the same one.
			Selection = new SelectionList( annotations );
			dmObjectsBounds = Rectangle.Empty;
			DefaultAttach = AttachMode.Point;
			EnableUI = false;
		}
		
		/// <summary>
		/// With null, Container returns null, so code that reads Container.PlotArea, Window or
		/// CreateGraphics needs Annotations to be set first.
		/// </summary>
		public AnnotationList() : this(null)
		{

		}

		IContainerX Container
		{
			get
			{
				if (Annotations != null)
					return Annotations.ContainerX;
				return null;
			}
		}

		Rectangle PaintRectangle
		{
			get { return dmLastPaintRect; }
		}

		Rectangle DrawRectangle
		{
			get { return dmLastDrawRect; }
		}

		internal override Annotations Annotations
		{
			get
			{
				return base.Annotations;
			}
			set
			{
				base.Annotations = value;
				Selection.Annotations = value;
			}
		}

		/// <summary>
		/// Gets the current object index
		/// </summary>
		public int CurrentObjectIndex { get { return dmCurrentObjectIndex; } }

		/// <summary>
		/// Lays out the annotation objects by their anchors and draws them.
		/// </summary>
		internal void ApplyAnchoredLayout( IGraphicsEx graphics, Rectangle rect, bool hideSelection, bool paintBefore, int dpiX, int dpiY )
		{
			// Two passes run per paint, one with paintBefore true and one with it false; each pass
			// handles only objects whose PaintBefore matches.
			graphics.CurrentObject = null;

			// when printing, objects are scaled from the screen DPI to the target DPI
			int targetDpiX = 0, targetDpiY = 0, sourceDpiX = 0, sourceDpiY = 0;

			// With an explicit target DPI, as when printing, the source DPI comes from a temporary
			// screen graphics from the container, which is disposed at once.
			if ( dpiX != 0 && dpiY != 0 )
			{
				IGraphicsEx screen = Container.CreateGraphics();
				sourceDpiX = (int) screen.Graphics.DpiX;
				sourceDpiY = (int) screen.Graphics.DpiY;
				targetDpiX = dpiX;
				targetDpiY = dpiY;
				((IDisposable) screen).Dispose();
			}
			else
			{
				// Otherwise source and target DPI are equal.
				sourceDpiX = targetDpiX = (int) graphics.Graphics.DpiX;
				sourceDpiY = targetDpiY = (int) graphics.Graphics.DpiY;
			}

			Point targetDpi = new Point( targetDpiX, targetDpiY );
			Point sourceDpi = new Point( sourceDpiX, sourceDpiY );

			dmObjectsBounds = Rectangle.Empty;
			// An empty rect means paint every object with no clip test and no bounds tracking.
			bool emptyRect = rect.IsEmpty;
			Rectangle plotArea = Container.PlotArea;
			GraphicsRegion savedClip = graphics.Clip;
			GraphicsRegion plotClip = graphics.CreateRegion( plotArea );

			// A change counts only when a previous rectangle exists, so the first pass never moves
			// anchored objects.
			bool rectChanged = !dmLastPaintRect.IsEmpty && !rect.Equals( dmLastPaintRect );
			bool plotAreaChanged = !dmLastDrawRect.IsEmpty && !plotArea.Equals( dmLastDrawRect );

			Rectangle lastPaintRect = dmLastPaintRect;
			Rectangle lastDrawRect = dmLastDrawRect;
			// Starts at -1 and is incremented before the PaintBefore filter, so it matches the
			// list position even for skipped items.
			dmCurrentObjectIndex = -1;

			foreach ( AnnotationObject item in this )
			{
				dmCurrentObjectIndex++;

				if ( item.PaintBefore != paintBefore )
					continue;

				bool plotAreaOnly = item.PlotAreaOnly;
				Rectangle clipBounds;
				Rectangle newBounds;
				Rectangle oldBounds;

				// Plot-area-only objects are measured against the plot area shifted to be relative
				// to rect, the same form stored in dmLastDrawRect, while their clip uses the
				// unshifted plot area.
				if ( plotAreaOnly )
				{
					clipBounds = plotArea;
					newBounds = plotArea;
					newBounds.Offset( -rect.X, -rect.Y );
					oldBounds = lastDrawRect;
				}
				else
				{
					clipBounds = rect;
					newBounds = rect;
					oldBounds = lastPaintRect;
				}

				bool changed = plotAreaOnly ? plotAreaChanged : rectChanged;

				// Anchoring adjusts only unattached objects, and only when their reference bounds
				// changed.
				if ( item.IsAttached == false && changed )
				{
					AnchorStyles anchor = item.Anchor;

					// With no anchor the object keeps centred: if the width grows from 400 to 500,
					// Left moves by 50.
					if ( anchor == AnchorStyles.None )
					{
						item.Top += ( newBounds.Height - oldBounds.Height ) / 2;
						item.Left += ( newBounds.Width - oldBounds.Width ) / 2;
					}
					else
					{
						// Right only moves Left by the full change (400 to 500 moves it 100);
						// Right with Left stretches Width by that change instead. Bottom and Top
						// work the same way vertically.
						if ( ( anchor & AnchorStyles.Right ) != 0 )
						{
							if ( ( anchor & AnchorStyles.Left ) != 0 )
								item.Width += newBounds.Width - oldBounds.Width;
							else
								item.Left += newBounds.Width - oldBounds.Width;
						}

						if ( ( anchor & AnchorStyles.Bottom ) != 0 )
						{
							if ( ( anchor & AnchorStyles.Top ) != 0 )
								item.Height += newBounds.Height - oldBounds.Height;
							else
								item.Top += newBounds.Height - oldBounds.Height;
						}

						// Left or top anchored plot-area objects also follow movement of the plot
						// area's origin.
						if ( plotAreaOnly )
						{
							if ( ( anchor & AnchorStyles.Left ) != 0 )
								item.Left += newBounds.Left - oldBounds.Left;

							if ( ( anchor & AnchorStyles.Top ) != 0 )
								item.Top += newBounds.Top - oldBounds.Top;
						}
					}
				}

				// Saves the position so that the painting offsets applied below are undone after
				// painting.
				int left = item.Left;
				int top = item.Top;
				bool resized = item.ResizeProportionally( targetDpi, sourceDpi );

				// For attached objects the position after ResizeProportionally becomes the one
				// restored.
				if ( item.IsAttached )
				{
					left = item.Left;
					top = item.Top;
				}
				else if ( resized )
				{
					item.Left += rect.Left;
					item.Top += rect.Top;
				}
				else if ( item.NeedsMove )
				{
					item.Left += rect.Left;
					item.Top += rect.Top;
					left = item.Left;
					top = item.Top;
					item.NeedsMove = false;
				}

				if ( emptyRect )
				{
					item.PaintObject( graphics );
				}
				else
				{
					Rectangle objectBounds = item.Bounds;
					dmObjectsBounds = Rectangle.Union( dmObjectsBounds, objectBounds );

					// The plot-area clip is set only around this object's paint, and the saved
					// clip is then put back.
					if ( plotAreaOnly )
						graphics.Clip = plotClip;

					// Paints only when the object's overlap with its clip bounds is not reported
					// degenerate by LineClipper.
					if ( !LineClipper.IsDegenerate( Rectangle.Intersect( clipBounds, objectBounds ) ) )
						item.PaintObject( graphics );

					if ( plotAreaOnly )
						graphics.Clip = savedClip;
				}

				// Selection handles are drawn only for selected objects, when UI is enabled and
				// hideSelection is false.
				if ( EnableUI && !hideSelection && Selection.Contains( item ) )
				{
					if ( emptyRect )
					{
						item.PaintSelection( graphics );
					}
					else
					{
						Rectangle intersected = Rectangle.Intersect( rect, item.Bounds );

						if ( !LineClipper.IsDegenerate( intersected ) )
							item.PaintSelection( graphics );
					}
				}

				// Applies the pending rectangle only after painting with the resized bounds.
				if ( resized )
					item.ApplyPendingRect();

				item.Left = left;
				item.Top = top;
			}

			plotClip.Dispose();

			// Only the after-paint pass records the rectangles, so both passes of one paint
			// compare against the same previous values.
			if ( paintBefore )
				return;

			plotArea.Offset( -rect.X, -rect.Y );
			dmLastDrawRect = plotArea;
			dmLastPaintRect = rect;
		}

		/// <summary>
		/// Returns null when the type is null or has no public parameterless constructor. Otherwise
		/// the new object is added, given the default attach mode, moved to left/top, sized from
		/// its bottom-right handle and coloured with the current defaults.
		/// </summary>
		internal AnnotationObject CreateObject( Type annotationType, int left, int top, int width, int height )
		{
			if ( annotationType == null )
				return null;

			AnnotationObject newAnnotation = null;

			ConstructorInfo constructor = annotationType.GetConstructor( Type.EmptyTypes );
			
			if ( constructor == null )
				return null;

			newAnnotation = (AnnotationObject) constructor.Invoke( BindingFlags.Default, null, new object[] { }, CultureInfo.CurrentCulture );

			if ( newAnnotation == null )
				return null;

			Add( newAnnotation );
			newAnnotation.SetAttachMode( DefaultAttach );
			isModified = true;
			newAnnotation.MoveBy( left, top, true );
			newAnnotation.ResizeByHandle( width, height, true, HitFlag.BottomRight );
			newAnnotation.Color = ObjectColor;
			newAnnotation.Border.Color = BorderColor;

			return newAnnotation;
		}

		internal bool IsTextTool()
		{
			return ObjectType == typeof( AnnotationText );
		}

		internal bool IsMultiSelection()
		{
			if ( HasSelection() == false )
				return false;

			return Selection.Count > 1;
		}

		/// <summary>
		/// True only when exactly one object is selected and it is a group.
		/// </summary>
		internal bool IsGroupSelected()
		{
			if ( HasSelection() == false )
				return false;

			if ( IsMultiSelection() )
				return false;

			return Selection [0].IsGroup();
		}

		/// <summary>
		/// Refreshes every selected object through Selection.RefreshAll.
		/// </summary>
		internal void UpdateSelection( bool newmode )
		{
			Selection.RefreshAll();
		}

		internal bool HasSelection()
		{
			return Selection.Count != 0;
		}

		internal void ClearSelection()
		{
			SelectObject( null, false, false );
		}

		internal void SetActiveObject( AnnotationObject value )
		{
			if ( ActiveObject != null )
				ActiveObject.ApplySelectedState( false );

			ActiveObject = value;

			if ( ActiveObject != null )
				ActiveObject.ApplySelectedState( true );
		}

		/// <summary>
		/// Drag code passes commit false while moving and true on mouse-up.
		/// </summary>
		internal void MoveSelection( int dx, int dy, bool commit )
		{
			isModified = true;
			Selection.MoveAll( dx, dy, commit, true );
		}

		/// <summary>
		/// Returns false when nothing is selected. A selected HitObject is cleared first, so later
		/// mouse handling never refers to a removed object.
		/// </summary>
		internal bool DeleteSelectedObjects()
		{
			if ( HasSelection() == false )
				return false;

			isModified = true;

			if ( HitObject != null && HitObject.IsSelected() )
			{
				HitState = HitFlag.NoHit;
				HitObject = null;
			}

			UpdateSelection( true );

			foreach ( AnnotationObject anno in Selection )
			{
				Remove( anno );
			}

			Selection.Clear();

			return true;
		}

		internal void ResizeSelection( int dx, int dy, bool commit, HitFlag handle )
		{
			isModified = true;
			Selection.ResizeAll( dx, dy, commit, handle );
		}

		/// <summary>
		/// Collects members by walking the list rather than Selection, so the group keeps their
		/// z-order. It then removes the members and adds the group at the end, which is the top,
		/// selected.
		/// </summary>
		internal void GroupSelectedObjects()
		{
			if ( IsMultiSelection() == false )
				return;

			isModified = true;

			AnnotationGroup newGroup = new AnnotationGroup();

			foreach ( AnnotationObject anno in this )
			{
				if ( anno.IsSelected() )
					newGroup.AddObject( anno );
			}

			newGroup.RecalcBounds();

			DeleteSelectedObjects();
			Add( newGroup );

			SelectObject( newGroup, false, false );
		}

		/// <summary>
		/// Moves the group's members into Selection, removes the group, and re-adds each member to
		/// the end of the list as selected.
		/// </summary>
		internal void UngroupSelectedObjects()
		{
			if ( IsGroupSelected() == false )
				return;

			isModified = true;
			UpdateSelection( true );

			AnnotationGroup g = (AnnotationGroup) Selection [0];

			ClearSelection();

			foreach ( AnnotationObject anno in g.Selection )
			{
				Selection.Add( anno );
			}

			Remove( g );

			UpdateSelection( true );
			RebuildSelection( true );
			UpdateSelection( true );
		}

		/// <summary>
		/// Rebuilds the list with unselected objects first and selected ones last, in Selection
		/// order. Later objects are hit-tested first by HitTestWithHandles.
		/// </summary>
		internal void BringSelectedToFront()
		{
			ArrayList others = new ArrayList( Count );

			foreach ( AnnotationObject anno in this )
			{
				if ( Selection.Contains( anno ) )
					continue;

				others.Add( anno );
			}

			Clear();

			foreach ( object anno in others )
			{
				Add( (AnnotationObject) anno );
			}

			foreach ( AnnotationObject anno in Selection )
			{
				Add( anno );
			}

			UpdateSelection( false );
		}

		/// <summary>
		/// Mirror of BringSelectedToFront: selected objects go first, that is to the bottom.
		/// </summary>
		internal void SendSelectedToBack()
		{
			ArrayList others = new ArrayList( Count );

			foreach ( AnnotationObject anno in this )
			{
				if ( Selection.Contains( anno ) )
					continue;

				others.Add( anno );
			}

			Clear();

			foreach ( AnnotationObject anno in Selection )
			{
				Add( anno );
			}

			foreach ( object anno in others )
			{
				Add( (AnnotationObject) anno );
			}

			UpdateSelection( false );
		}

		/// <summary>
		/// Stores the colour as the default for new objects and applies it to every selected
		/// object.
		/// </summary>
		internal void SetDisplayColor( Color color, bool isFillColor )
		{
			isModified = true;

			if ( isFillColor == false )
			{
				BorderColor = color;
				Selection.SetAttributeValue( StdAttr.BorderColor, 0, color );
			}
			else
			{
				ObjectColor = color;
				Selection.SetAttributeValue( StdAttr.Color, 0, color );
			}

			UpdateSelection( true );
		}

		/// <summary>
		/// Tests the handles of selected objects first, newest first, then the pixels of all
		/// objects from the top of the list down; a result above zero counts as a hit. On a miss,
		/// flags keeps the value from the last test run.
		/// </summary>
		internal AnnotationObject HitTestWithHandles( Point point, ref HitFlag flags )
		{
			for ( int i = Selection.Count - 1; i >= 0; i-- )
			{
				AnnotationObject anno = Selection [i];

				if ( ( flags = anno.HitTestHandles( point ) ) > 0 )
				{
					return anno;
				}
			}

			for ( int i = Count - 1; i >= 0; i-- )
			{
				AnnotationObject anno = this [i];

				if ( ( flags = anno.HitTestPixels( point ) ) > 0 )
				{
					return anno;
				}
			}

			return null;
		}

		/// <summary>
		/// Serializes only the selection into a binary memory stream. Passing false means the
		/// clipboard data does not outlive the process, and clipboard exceptions are swallowed.
		/// </summary>
		internal void CopyToClipboard()
		{
			// Create a MemoryStream into which the content will be serialized
			Stream stream = new MemoryStream();
			IPersistWriter writer = new PersistBinaryWrite( stream );
			
			writer.Start( this, "AnnotationList" );

			writer.WriteCollection( "Selection", Selection, typeof( SelectionList ), null );

			try
			{
				Clipboard.SetDataObject( new DataObject( new StreamRewinder( stream ) ), false );
			}
			catch
			{
				// there is nothing can be done here
			}
		}

		/// <summary>
		/// Returns silently if clipboard access throws or holds no StreamRewinder. Otherwise
		/// Selection is replaced by the deserialized objects, and each is added, offset by 10,10 so
		/// it does not cover its source, and marked selected.
		/// </summary>
		internal void PasteFromClipboard()
		{
			object data = null;

			try
			{
				data = Clipboard.GetDataObject().GetData( typeof( StreamRewinder ) );
			}
			catch
			{
				return;
			}

			StreamRewinder obj = data as StreamRewinder;

			if (obj == null) return;

			ClearSelection();

			IPersistReader reader = new PersistBinaryRead( obj.Rewind() );
			
			reader.Start( this, "AnnotationList" );

			Selection.Clear();

			bool fail;
			Selection = (SelectionList) reader.ReadCollection( "Selection", Selection, typeof( SelectionList ), null, out fail );

			foreach ( AnnotationObject item in Selection )
			{
				Add( item );

				item.MoveBy( 10, 10, true );
				item.SetSelected( true );
			}
		}

		/// <summary>
		/// Returns false only when item is already selected and selectedState is true. With
		/// multiple and selectedState false, an already selected item is toggled off. Without
		/// multiple, all are deselected first, so a null item clears the selection.
		/// </summary>
		internal bool SelectObject( AnnotationObject item, bool multiple, bool selectedState )
		{
			AnnotationObject newAnno = null;
			bool wasSelected = false;

			if ( item != null )
			{
				newAnno = item;
				wasSelected = newAnno.IsSelected();
			}

			if ( wasSelected && selectedState )
				return false;

			if ( item != ActiveObject )
				SetActiveObject( null );

			if ( wasSelected && selectedState == false && multiple )
			{
				if ( Selection.Contains( item ) )
				{
					Selection.Remove( item );
				}

				newAnno.SetSelected( false );
				return true;
			}

			if ( multiple == false )
			{
				foreach ( AnnotationObject anno in Selection )
				{
					anno.SetSelected( false );
				}

				Selection.Clear();
			}

			if ( newAnno != null )
			{
				Selection.Add( newAnno );
				newAnno.SetSelected( true );
			}

			return true;
		}

		/// <summary>
		/// Re-adds every selected object to the end of the list.
		/// </summary>
		internal void RebuildSelection( bool select )
		{
			isModified = true;

			foreach ( AnnotationObject item in Selection )
			{
				if ( select )
					item.SetSelected( true );

				Add( item );
			}
		}

		/// <summary>
		/// Needs HitObject from an earlier HandleMouseMove. If the object is already selected, the
		/// Select flag is cleared, so a release without a move and with multiple toggles it off in
		/// CommitMouseAction. Activation returns without starting capture.
		/// </summary>
		internal bool BeginMouseDrag( Point point, bool multiple )
		{
			if ( HitObject == null )
				return false;

			if ( ( HitState & HitFlag.Select ) == HitFlag.Select )
			{
				if ( SelectObject( HitObject, multiple, true ) == false )
					HitState &= ~HitFlag.Select;
			}

			if ( ( HitState & HitFlag.Activate ) == HitFlag.Activate )
			{
				SetActiveObject( HitObject );
				return true;
			}

			if ( multiple )
				HitState |= HitFlag.Multi;

			dmAnyCaptureMode = true;
			dmMouseMove = false;
			DragOrigin = LastPoint = point;
			return true;
		}

		/// <summary>
		/// Outside capture, it returns whether the pointer is over an object or a drawing tool is
		/// active. During capture, locked objects and repeated points are ignored; otherwise the
		/// move or resize is applied uncommitted and feedback is drawn clipped to the last paint
		/// rectangle.
		/// </summary>
		internal bool HandleMouseMove( Point point, bool multiple )
		{
			Control window = (Control) Container.Window;

			if ( dmAnyCaptureMode == false )
			{
				if ( ObjectType != null )
				{
					window.Cursor = Cursors.Cross;
					return true;
				}

				AnnotationObject anno = HitObject = HitTestWithHandles( point, ref HitState );

				if ( anno != null )
				{
					window.Cursor = dmCursors [ (int) ( HitState & HitFlag.Cursor ) ];
					return true;
				}

				window.Cursor = Cursors.Arrow;
				return false;
			}

			window.Cursor = dmCursors [ (int) ( HitState & HitFlag.Cursor ) ];

			if ( ( HitState & HitFlag.Locked ) == HitFlag.Locked )
				return true;

			if ( point.X == LastPoint.X && point.Y == LastPoint.Y )
				return true;

			Size delta = Size.Empty;

			IGraphicsEx g = Container.CreateGraphics();
			GraphicsRegion clip = g.CreateRegion( dmLastPaintRect );
			g.Clip = clip;
			ComputeDragSize( ref delta, point, HitState, multiple );

			// handle resize or move
			if ( ( HitState & HitFlag.Move ) == HitFlag.Move )
			{
				MoveSelection( delta.Width, delta.Height, false );
			}
			else
			{
				ResizeSelection( delta.Width, delta.Height, false, HitState );
			}

			Selection.DrawDragFeedback( g );
			((IDisposable) g).Dispose();
			clip.Dispose();

			dmMouseMove = true;
			LastPoint = point;
			return true;
		}

		internal bool HandleMouseUp( Point point, bool multiple )
		{
			return CommitMouseAction( point, multiple, false );
		}

		/// <summary>
		/// Returns false if no capture is active or the HitFlag.Capture bit keeps it, leaving
		/// capture on. A release without a move acts as a click. An abort with no tool commits a
		/// zero move; with a tool it deletes the selection.
		/// </summary>
		internal bool CommitMouseAction( Point point, bool multiple, bool abort )
		{
			if ( dmAnyCaptureMode == false )
				return false;

			if ( ( HitState & HitFlag.Capture ) == HitFlag.Capture )
				return false;

			dmAnyCaptureMode = false;

			if ( dmMouseMove == false )
			{
				SelectObject( HitObject, ( HitState & HitFlag.Multi ) == HitFlag.Multi, ( HitState & HitFlag.Select ) == HitFlag.Select );
				return true;
			}

			if ( abort )
			{
				if ( ObjectType == null )
					MoveSelection( 0, 0, true );
				else
					DeleteSelectedObjects();

				return true;
			}

			Size delta = new Size( 0, 0 );
			ComputeDragSize( ref delta, point, HitState, multiple );

			if ( ( HitState & HitFlag.Move ) == HitFlag.Move )
			{
				MoveSelection( delta.Width, delta.Height, true );
			}
			else
			{
				ResizeSelection( delta.Width, delta.Height, true, HitState );
			}

			UpdateSelection( false );
			return true;
		}

		/// <summary>
		/// With multiple, a move keeps only the dominant axis and a resize copies the dominant
		/// delta to the other axis, judged by HitState: a delta of (30,-10) becomes (30,0) for a
		/// move and (30,30) for a resize.
		/// </summary>
		internal void ComputeDragSize( ref Size delta, Point point, HitFlag flags, bool multiple )
		{
			int iDx;
			int iDy;

			// create delta
			delta.Width = ( point.X - DragOrigin.X );
			delta.Height = ( point.Y - DragOrigin.Y );

			if ( multiple == false )
				return;

			iDx = Math.Abs( delta.Width );
			iDy = Math.Abs( delta.Height );

			if ( iDx > iDy )
			{
				if ( ( HitState & HitFlag.Move ) == 0 )
					delta.Height = delta.Width;
				else
					delta.Height = 0;
			}
			else
			{
				if ( ( HitState & HitFlag.Move ) == 0 )
					delta.Width = delta.Height;
				else
					delta.Width = 0;
			}
		}

		/// <summary>
		/// Returns null.
		/// </summary>
		PropertyManager.ContainerCollection GetChildPropertyManagers() 
		{
			return null;
		}

		/// <summary>
		/// Saves this level's state at index, then lets the base save at level + 1 from index 0,
		/// and ORs in this set's flags.
		/// </summary>
		[CLSCompliant(false)]
		protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			_PropertySet.SaveState(savedPropertyManagers, level, index);
			base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
			isAnyPropertySet = isAnyPropertySet || _PropertySet.IsAnySet;
			isAnyPropertyDirty = isAnyPropertyDirty || _PropertySet.IsAnyDirty;
		}

		/// <summary>
		/// Restores in the same level order as ResolveNestedProperties saved.
		/// </summary>
		[CLSCompliant(false)]
		protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
		{
			_PropertySet.RestoreFromState(savedPropertyManagers, level, index);
			base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
		}

		protected override void ResetDirty()
		{
			base.ResetDirty();
			_PropertySet.ResetDirty();
		}

		protected override void MakeSetDirty()
		{
			base.MakeSetDirty();
			_PropertySet.MakeSetDirty();
		}

		#region IPersistable implementation
		/// <summary>
		/// Writes the base data, then the property set, then both rectangles under the keys from
		/// _PropertyNames.
		/// </summary>
		[CLSCompliant(false)]
		protected override void Save(IPersistWriter writer)
		{			
			base.Save(writer);

			_PropertySet.Save(writer);

			writer.Write("PaintRectangle", dmLastPaintRect);
			writer.Write("DrawtRectangle", dmLastDrawRect);
		}

		/// <summary>
		/// Reads in the same order as Save. When the reader style lacks the Node flag, a rectangle
		/// that was not read resets to Empty, so the next layout pass makes no anchor adjustment.
		/// </summary>
		[CLSCompliant(false)]
		protected override void Load(IPersistReader reader)
		{
			base.Load(reader);

			_PropertySet.Load(reader);

			bool useDefaultValue = ( reader.Style & PersistStyles.Node ) == 0;
		
			bool assigned = false;

			if (_PropertySet.ShouldSerialize(reader, PropertyIndexes.PaintRectangleIndex))
			{
				System.Drawing.Rectangle paintRect = new System.Drawing.Rectangle();
				assigned = reader.Read("PaintRectangle", ref paintRect);

				if (assigned)
				{
					dmLastPaintRect = paintRect;
				}
			}

			if (useDefaultValue && !assigned)
			{
				dmLastPaintRect = System.Drawing.Rectangle.Empty;
			}

			assigned = false;

			if (_PropertySet.ShouldSerialize(reader, PropertyIndexes.DrawRectangleIndex))
			{
				System.Drawing.Rectangle drawRect = new System.Drawing.Rectangle();
				assigned = reader.Read("DrawtRectangle", ref drawRect);

				if (assigned)
				{
					dmLastDrawRect = drawRect;
				}
			}

			if (useDefaultValue && !assigned)
			{
				dmLastDrawRect = System.Drawing.Rectangle.Empty;
			}
		}
		#endregion
	};
}
