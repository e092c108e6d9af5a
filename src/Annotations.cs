using System;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using DravoTec.WinForms.Internal;
using SoftwareFX.WinForms.Internal;

namespace DravoTec.WinForms.Annotation
{
	/// <summary>
	/// Chart extension that paints annotation objects and lets the user draw and edit them.
	/// </summary>
	public class Annotations : IChartExtension, IPersistable
	{
		/// <summary>
		/// Resource names are this prefix plus a name. For example, "Strings" gives the base name
		/// DravoTec.WinForms.Annotation.Resources.Strings.
		/// </summary>
		const string ResourcePrefix = "DravoTec.WinForms.Annotation.Resources.";

		AnnotationList dmList;
		AnnotationToolBar dmCmdsUI;
		IContainerX dmContainer;

		/// <summary>
		/// Instantiates an <see cref="Annotations"/> extension with an empty list and its toolbar.
		/// </summary>
		public Annotations()
		{
			dmList = new AnnotationList( this );
			dmCmdsUI = new AnnotationToolBar( this );
		}

		/// <summary>
		/// Occurs when the chart sends a click to an annotation object.
		/// </summary>
		public event AnnotationEventHandler Click;

		/// <summary>
		/// Occurs when the user changes the selection.
		/// </summary>
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Occurs when the user deletes the selected objects.
		/// </summary>
		public event EventHandler SelectionDeleted;

		/// <summary>
		/// Occurs when a command that is not an annotation command is raised on the toolbar's commands.
		/// </summary>
		public event AnnotationCommandEventHandler UserCommand;

		/// <summary>
		/// Occurs before an annotation command is handled; set Handled to skip the internal handler.
		/// </summary>
		public event AnnotationCommandEventHandler InternalCommand;

		/// <summary>
		/// Gets the annotation objects.
		/// </summary>
		public AnnotationList List { get { return dmList; } }

		/// <summary>
		/// Gets the annotation toolbar.
		/// </summary>
		public DockableToolBar ToolBar { get { return dmCmdsUI.ToolBar; } }

		/// <summary>
		/// Gets the chart the annotations are attached to.
		/// </summary>
		public Chart Chart { get { return dmContainer as Chart; } }

		/// <summary>
		/// Gets or sets whether the user may select and edit the objects with the mouse.
		/// </summary>
		public bool EnableUI
		{
			get { return dmList.EnableUI; }
			set
			{
				dmList.EnableUI = value;
				if ( dmContainer != null )
					dmContainer.Invalidate( Rectangle.Empty );
			}
		}

		internal AnnotationToolBar CmdsUI { get { return dmCmdsUI; } }

		internal IContainerX ContainerX { get { return dmContainer; } }

		internal void OnClick( AnnotationEventArgs e )
		{
			if ( Click != null )
				Click( this, e );
		}

		internal void OnSelectionChanged( EventArgs e )
		{
			if ( SelectionChanged != null )
				SelectionChanged( this, e );
		}

		internal void OnSelectionDeleted( EventArgs e )
		{
			if ( SelectionDeleted != null )
				SelectionDeleted( this, e );
		}

		internal void OnUserCommand( AnnotationCommandEventArgs e )
		{
			if ( UserCommand != null )
				UserCommand( this, e );
		}

		internal void OnInternalCommand( AnnotationCommandEventArgs e )
		{
			if ( InternalCommand != null )
				InternalCommand( this, e );
		}

		// A string of Resources/Strings.resx
		internal string GetString( string name )
		{
			// A new ResourceManager is made on each call. A missing name gives null.
			return new ResourceManager( ResourcePrefix + "Strings", typeof( Annotations ).Assembly ).GetString( name, CultureInfo.CurrentUICulture );
		}

		// The resource set Resources/<name>.resx of the type's assembly
		internal ResourceSet GetResourceSet( string name, Type type )
		{
			// A null type falls back to this assembly. The set is created if not loaded yet and
			// falls back through parent cultures.
			return new ResourceManager( ResourcePrefix + name, ( type ?? typeof( Annotations ) ).Assembly ).GetResourceSet( CultureInfo.InvariantCulture, true, true );
		}

		// The id of the object being painted
		internal string GetCurrentObjectId()
		{
			// Formatted with the invariant culture so that the id does not change with the user's
			// culture.
			return dmList.CurrentObjectIndex.ToString( CultureInfo.InvariantCulture );
		}

		void OnSelectionUpdated()
		{
			OnSelectionChanged( EventArgs.Empty );
			dmCmdsUI.UpdateCommandStates();
		}

		// When an object is done the tool returns to the selector
		void EndMouseAction()
		{
			dmList.ObjectType = null;
			OnSelectionUpdated();
		}

		bool ShowContextMenu( Point point )
		{
			HitFlag hit = HitFlag.NoHit;
			AnnotationObject item = dmList.HitTestWithHandles( point, ref hit );

			// Returns false with nothing under the point, leaving the right click to the caller.
			if ( item == null )
				return false;

			// A handler that returns anything other than -1 takes the click, and no menu is shown.
			if ( item.HandleCustomCommand( point, null, AnnObjCustCmd.RightClick ) != -1 )
				return true;

			// An object that is not yet selected is selected before the menu opens.
			if ( !item.IsSelected() )
				dmList.SelectObject( item, false, false );

			OnSelectionUpdated();
			dmCmdsUI.ShowContextMenu( point, ToolIcon.Slot00 );
			return true;
		}

		#region IChartExtension
		void IChartExtension.Attach( IContainerX container )
		{
			// The container is set before the objects and toolbar are attached so that they can
			// reach it.
			dmContainer = container;

			foreach ( AnnotationObject item in dmList )
				item.SetOwner( this );

			dmCmdsUI.AddCommandItem( container.Commands );
			dmCmdsUI.AttachToContainer( container );
		}

		void IChartExtension.Detach()
		{
			// Selection and commands are released while the container is still set.
			dmList.ClearSelection();
			dmCmdsUI.ReleaseCommands();
			dmContainer = null;

			foreach ( AnnotationObject item in dmList )
				item.SetOwner( this );
		}

		void IChartExtension.Paint( IGraphicsEx graphics, Rectangle bounds, bool paintBefore, int dpiX, int dpiY )
		{
			dmList.ApplyAnchoredLayout( graphics, bounds, !EnableUI, paintBefore, dpiX, dpiY );
		}

		IHitTestElement IChartExtension.HitTest( Point point )
		{
			HitFlag hit = HitFlag.NoHit;
			return dmList.HitTest( point, ref hit );
		}

		bool IChartExtension.OnMouseDown( Point point, MouseButtons buttons, Keys modifiers )
		{
			// Returning false leaves the event to the chart.
			if ( !EnableUI )
				return false;

			// a polygon being drawn takes its vertices on mouse up
			if ( ( dmList.HitState & HitFlag.Capture ) == HitFlag.Capture )
				return true;

			if ( buttons == MouseButtons.Right )
				return ShowContextMenu( point );

			if ( buttons != MouseButtons.Left )
				return false;

			if ( dmList.ObjectType != null )
			{
				// A new object starts with zero size at the press point. The BottomRight hit state
				// makes the drag size it from that corner.
				AnnotationObject created = dmList.CreateObject( dmList.ObjectType, point.X, point.Y, 0, 0 );
				dmList.SelectObject( created, false, false );
				dmList.HitObject = created;
				dmList.HitState = HitFlag.BottomRight | created.HitTestOffset( point.X, point.Y );
				dmList.BeginMouseDrag( point, false );
				return true;
			}

			// HitState is passed by reference, so the hit test records which handle was hit.
			dmList.HitObject = dmList.HitTestWithHandles( point, ref dmList.HitState );

			if ( dmList.HitObject != null )
				dmList.BeginMouseDrag( point, ( modifiers & Keys.Shift ) == Keys.Shift );
			else if ( dmList.HasSelection() || dmList.ActiveObject != null )
				dmList.ClearSelection();
			else
				return false;

			OnSelectionUpdated();
			return true;
		}

		bool IChartExtension.OnMouseMove( Point point, MouseButtons buttons, Keys modifiers )
		{
			return EnableUI && dmList.HandleMouseMove( point, ( modifiers & Keys.Shift ) == Keys.Shift );
		}

		bool IChartExtension.OnMouseUp( Point point, MouseButtons buttons, Keys modifiers )
		{
			if ( !EnableUI )
				return false;

			if ( dmList.HandleMouseUp( point, ( modifiers & Keys.Shift ) == Keys.Shift ) )
			{
				EndMouseAction();
				return true;
			}

			// each click of a polygon being drawn adds a vertex
			if ( ( dmList.HitState & HitFlag.Capture ) == HitFlag.Capture && dmList.HitObject != null )
			{
				dmList.HitObject.HitTestOffset( point.X, point.Y );
				// The next segment starts from the vertex just added.
				dmList.DragOrigin = dmList.LastPoint = point;
				return true;
			}

			return false;
		}

		bool IChartExtension.OnMouseDoubleClick( Point point, MouseButtons buttons, Keys modifiers )
		{
			if ( !EnableUI || ( dmList.HitState & HitFlag.Capture ) != HitFlag.Capture )
				return false;

			// Capture is cleared first so that this mouse-up finishes the object instead of adding
			// another vertex.
			dmList.HitState &= ~HitFlag.Capture;
			dmList.HandleMouseUp( point, false );
			EndMouseAction();
			return true;
		}

		bool IChartExtension.OnKeyDown( Keys key )
		{
			if ( !EnableUI )
				return false;

			// SelectionDeleted is raised and the key is taken only when something was actually
			// deleted.
			if ( key == Keys.Delete && dmList.DeleteSelectedObjects() )
			{
				OnSelectionDeleted( EventArgs.Empty );
				dmCmdsUI.UpdateCommandStates();
				return true;
			}

			if ( key == Keys.Escape )
			{
				// Escape ends any vertex capture and commits the pending action at the last point.
				// Other keys are left to the chart.
				dmList.HitState &= ~HitFlag.Capture;

				if ( dmList.CommitMouseAction( dmList.LastPoint, false, true ) )
				{
					dmList.UpdateSelection( false );
					EndMouseAction();
					return true;
				}
			}

			return false;
		}
		#endregion

		#region IPersistable
		void IPersistable.Save( IPersistWriter writer )
		{
			writer.WriteObject( "List", dmList, typeof( AnnotationList ) );
			writer.WriteObject( "ToolBar", dmCmdsUI, typeof( AnnotationToolBar ) );
		}

		void IPersistable.Load( IPersistReader reader )
		{
			bool found;

			// The selection is cleared before the list is read. A missing entry leaves the list or
			// toolbar as the reader leaves it.
			dmList.ClearSelection();
			reader.ReadObject( "List", dmList, typeof( AnnotationList ), out found );
			reader.ReadObject( "ToolBar", dmCmdsUI, typeof( AnnotationToolBar ), out found );

			if ( dmContainer != null )
				dmContainer.Invalidate( Rectangle.Empty );
		}
		#endregion
	}
}
