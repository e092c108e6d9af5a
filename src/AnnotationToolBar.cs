/*
 * Builds and runs the annotation toolbar: a dockable toolbar and its command collection, whose
 * commands choose the kind of annotation to draw and edit, arrange, lock, attach and style the
 * selected annotations. The constructor creates the commands and the bar. AttachToContainer then
 * docks the bar in a host container, AddCommandItem can add a toggle command that shows or hides
 * it, and DetachFromContainer undoes both. Command events pass through OnToolBarCommand, which
 * first offers them to the owning Annotations object and then applies the built-in action inside
 * an undo/redo operation. UpdateCommandStates recomputes enabled and checked states from the
 * selection after changes, and persistence saves and restores the toolbar and its property state.
 */
using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using SoftwareFX.WinForms;
using SoftwareFX.WinForms.Internal;
using DravoTec.WinForms.Internal;
using PropertyManager = SoftwareFX.WinForms.Internal.PropertyManager;

namespace DravoTec.WinForms.Annotation
{
	internal class AnnotationToolBar : IPropertyManagerContainer, IPersistable
	{
		/// <summary>
		/// Wraps the one nested toolbar in slot 0, so the property-manager helpers below can
		/// recurse into it one level deeper.
		/// </summary>
		private PropertyManager.ContainerCollection GetContainers()
		{
			PropertyManager.ContainerCollection containerCollection = new PropertyManager.ContainerCollection(1);
			containerCollection.Add(this.toolBar, 0);
			return containerCollection;
		}
		
		protected virtual void SaveProperties(BinaryWriter writer, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			this.propertyManager.SaveState(writer, level, index);
			// Both flags start false; the nested call below may set them to true by reference.
			isAnyPropertyDirty = false;
			isAnyPropertySet = isAnyPropertyDirty;
			// Nested state is written at level + 1 from index 0, the same layout RestoreProperties
			// reads back.
			this.GetContainers().ResolveNestedProperties(ref this.propertyManager, writer, level + 1, 0, reverseOperations, ref isAnyPropertySet, ref isAnyPropertyDirty);
		}
		
		/// <summary>
		/// Forwards to the virtual method, so an override in a subclass is what the interface call
		/// reaches.
		/// </summary>
		void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter writer, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			this.SaveProperties(writer, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
		}
		
		protected virtual void RestoreProperties(BinaryReader reader, int level, int index, bool reverseOperations)
		{
			this.propertyManager.RestoreFromState(reader, level, index);
			// This object's state is read before the toolbar's; the order must match
			// SaveProperties or the stream would be misread.
			this.GetContainers().RestorePropertyManagers(ref this.propertyManager, reader, level + 1, 0, reverseOperations);
		}
		
		void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader reader, int level, int index, bool reverseOperations)
		{
			this.RestoreProperties(reader, level, index, reverseOperations);
		}
		
		protected virtual void ResetDirtyState()
		{
			this.GetContainers().ResetDirty(ref this.propertyManager);
		}
		
		void IPropertyManagerContainer.ResetDirty()
		{
			this.ResetDirtyState();
		}
		
		protected virtual void SetDirtyState()
		{
			this.GetContainers().MakeSetDirty(ref this.propertyManager);
		}
		
		void IPropertyManagerContainer.MakeSetDirty()
		{
			this.SetDirtyState();
		}
		
		void IPersistable.Save(IPersistWriter writer)
		{
			this.SaveToolBar(writer);
		}
		
		protected virtual void SaveToolBar(IPersistWriter writer)
		{
			// Property-manager state goes first and the toolbar object second; LoadToolBar reads
			// them in the same order.
			this.propertyManager.Save(writer);
			writer.WriteObject("ToolBar", this.toolBar, typeof(DockableToolBar));
		}
		
		void IPersistable.Load(IPersistReader reader)
		{
			this.LoadToolBar(reader);
		}
		
		protected virtual void LoadToolBar(IPersistReader reader)
		{
			this.propertyManager.Load(reader);
			// Outside node style, a toolbar missing from the stream is cleared to null instead of
			// being kept.
			bool resetToolBar = (reader.Style & PersistStyles.Node) == 0;
			bool toolBarRead = false;
			// The toolbar is read only if property 0 is marked for serialization, and it replaces
			// the field only when the read succeeded.
			if (this.propertyManager.ShouldSerialize(reader, 0))
			{
				DockableToolBar dockableToolBar = (DockableToolBar)reader.ReadObject("ToolBar", this.toolBar, typeof(DockableToolBar), out toolBarRead);
				if (toolBarRead)
				{
					this.toolBar = dockableToolBar;
				}
			}
			if (resetToolBar && !toolBarRead)
			{
				this.toolBar = null;
			}
			// LoadCommands returns at once if the toolbar ended up null.
			this.LoadCommands(reader);
		}
		
		public AnnotationToolBar(Annotations annotations)
		{
			// Indexed by the Selector sub-item: slot 0 sets no type and slot n gives the type to
			// draw, e.g. nID2 = 3 picks AnnotationArrow. UpdateCommandStates uses the same order
			// to check command Selector + index.
			this.objectTypes = new Type[]
			{
				null,
				typeof(AnnotationRectangle),
				typeof(AnnotationCircle),
				typeof(AnnotationArrow),
				typeof(AnnotationArc),
				typeof(AnnotationPicture),
				typeof(AnnotationText),
				typeof(AnnotationBalloon),
				typeof(AnnotationPolygon)
			};
			this.annotations = annotations;
			// Annotations must be assigned first, because InitCommands reads its resource set.
			this.CreateToolBar();
			// 0 means no toggle command is registered; AttachToContainer tests this before syncing
			// the check mark.
			this.toolBarCommandId = 0;
		}
		
		internal DockableToolBar ToolBar
		{
			get
			{
				return this.toolBar;
			}
		}
		
		internal CommandCollection Commands
		{
			get
			{
				return this.commands;
			}
		}
		
		private void LoadCommands(IPersistReader reader)
		{
			// A load that left no toolbar has no commands to wire.
			if (this.toolBar == null)
			{
				return;
			}
			if (!this.toolBar.InnerToolBar.HasItems)
			{
				// InitCommands runs only when the loaded bar brings a non-null collection that
				// differs from the current one, so handlers are not attached twice to the same
				// collection.
				CommandCollection previousCommands = this.commands;
				this.commands = this.toolBar.Commands;
				if (this.commands != null && previousCommands != this.commands)
				{
					this.InitCommands();
				}
				this.InitToolBarItems();
			}
			// The visibility handler is attached whether or not the items were rebuilt.
			this.toolBar.VisibleChanged += this.OnToolBarVisibleChanged;
		}
		
		internal void ReleaseCommands()
		{
			// The bar and its toggle command leave the container before the collection is
			// disposed.
			this.DetachFromContainer();
			if (this.commands != null)
			{
				this.commands.Dispose();
			}
		}
		
		private void CreateToolBar()
		{
			// Commands are initialised before the inner toolbar gets them, and the items are laid
			// out after that; the bar starts hidden.
			this.commands = new CommandCollection();
			this.InitCommands();
			this.toolBar = new DockableToolBar();
			this.toolBar.InnerToolBar.Commands = this.commands;
			this.InitToolBarItems();
			this.toolBar.Visible = false;
			this.toolBar.VisibleChanged += this.OnToolBarVisibleChanged;
		}
		
		private void OnToolBarVisibleChanged(object sender, EventArgs e)
		{
			// Showing the bar turns the annotation UI on; hiding it leaves EnableUI as it is.
			if (this.toolBar.Visible)
			{
				this.annotations.EnableUI = true;
			}
		}
		
		private void InitCommands()
		{
			ICommandCollection commandInterface = this.commands;
			commandInterface.CommandEvent += this.OnToolBarCommand;
			ResourceSet resources = this.annotations.GetResourceSet("Commands", null);
			// Sets up the command range FirstCommand through LastCommand from the Commands
			// resource set.
			commandInterface.Init(resources, 16, (int)AnnCommandID.FirstCommand, (int)AnnCommandID.LastCommand, (int)AnnCommandID.Reserved);
			commandInterface.DrawItem += this.DrawCommandItem;
			commandInterface.MeasureItem += this.MeasureCommandItem;
			commandInterface.Interactive = false;
		}
		
		private void InitToolBarItems()
		{
			// Item order on the inner toolbar; the -1 entries sit between groups of related
			// commands.
			int[] items = new int[]
			{
				(int)AnnCommandID.Selector,
				(int)AnnCommandID.NewRectangle,
				(int)AnnCommandID.NewCircle,
				(int)AnnCommandID.NewArrow,
				(int)AnnCommandID.NewArc,
				(int)AnnCommandID.NewPicture,
				(int)AnnCommandID.NewText,
				(int)AnnCommandID.NewBalloon,
				(int)AnnCommandID.NewPolygon,
				-1,
				(int)AnnCommandID.FillColor,
				(int)AnnCommandID.BorderColor,
				-1,
				(int)AnnCommandID.Copy,
				(int)AnnCommandID.Paste,
				-1,
				(int)AnnCommandID.BringToFront,
				(int)AnnCommandID.SendToBack,
				-1,
				(int)AnnCommandID.Group,
				(int)AnnCommandID.Ungroup,
				-1,
				(int)AnnCommandID.FlipVertical,
				(int)AnnCommandID.FlipHorizontal,
				(int)AnnCommandID.RotateRight,
				(int)AnnCommandID.RotateLeft
			};
			this.toolBar.InnerToolBar.Init(items);
		}
		
		internal void AddCommandItem(CommandCollection commandCollection)
		{
			ICommandCollection commandInterface = commandCollection;
			// One ID is reserved in the host collection for the toggle command.
			this.toolBarCommandId = commandInterface.ReserveCommands(1);
			Command command = commandCollection[29474];
			// The Contains check keeps the host's sub-command list free of duplicates when the
			// reserved ID is already listed.
			if (!command.SubCommands.Contains(this.toolBarCommandId))
			{
				Command toolBarCommand = new Command(this.toolBarCommandId);
				commandCollection.Add(toolBarCommand);
				toolBarCommand.Text = this.annotations.GetString("Toolbar");
				toolBarCommand.Style = CommandStyles.Toggle;
				toolBarCommand.ImageIndex = -1;
				// The check mark starts out matching the bar's current visibility.
				toolBarCommand.Checked = this.toolBar.Visible;
				// The toggle goes right after sub-command 29478 when present, otherwise at the end
				// of the list.
				int index = command.SubCommands.IndexOf(29478);
				if (index >= 0)
				{
					command.SubCommands.Insert(index + 1, this.toolBarCommandId);
				}
				else
				{
					command.SubCommands.Add(this.toolBarCommandId);
				}
			}
			// Attached in every case, so OnCommandEvent sees the toggle even when it was already
			// listed.
			commandInterface.CommandEvent += this.OnCommandEvent;
		}
		
		internal void AttachToContainer(IContainerX newContainer)
		{
			// If delayed command setup ran now, the bar is told its commands changed so it
			// refreshes.
			if (((ICommandCollection)this.commands).DelayedInit(true))
			{
				((IDockableBar)this.toolBar).BarEvent(BarEvent.CommandsChanged, null);
			}
			this.container = newContainer;
			this.toolBar.ZOrder = 11;
			this.container.AddBar(this.toolBar, false);
			// Only a toggle registered by AddCommandItem gets its check mark synced to visibility.
			if (this.toolBarCommandId != 0)
			{
				newContainer.Commands[this.toolBarCommandId].Checked = this.toolBar.Visible;
			}
			this.UpdateCommandStates();
		}
		
		internal void DetachFromContainer()
		{
			if (this.container == null)
			{
				return;
			}
			CommandCollection containerCommands = this.container.Commands;
			ICommandCollection commandInterface = containerCommands;
			// IgnoreDirty is raised while the command and bar are removed and restored afterwards
			// to its earlier value, so these removals are not recorded as changes.
			bool ignoreDirty = commandInterface.IgnoreDirty;
			commandInterface.IgnoreDirty = true;
			Command command = containerCommands[29474];
			int index = command.SubCommands.IndexOf(this.toolBarCommandId);
			if (index >= 0)
			{
				command.SubCommands.RemoveAt(index);
			}
			commandInterface.Remove(this.toolBarCommandId);
			this.container.RemoveBar(this.toolBar);
			commandInterface.IgnoreDirty = ignoreDirty;
			this.container = null;
			commandInterface.CommandEvent -= this.OnCommandEvent;
			// Reset to 0, so a later AttachToContainer skips the check-mark sync until
			// AddCommandItem runs again.
			this.toolBarCommandId = 0;
		}
		
		internal void OnCommandEvent(object sender, CommandsEventArgs e)
		{
			// Only notification 0 for the toggle ID flips visibility; other notifications and IDs
			// are ignored.
			if (e.nNotify != 0)
			{
				return;
			}
			if (e.nID != this.toolBarCommandId)
			{
				return;
			}
			this.toolBar.Visible = !this.toolBar.Visible;
		}
		
		/// <summary>
		/// Returns true when OnToolBarCommand should go on with its built-in action. A positive
		/// nID2 is added to the ID, e.g. nID 5 with nID2 3 raises 8. IDs below FirstCommand go to
		/// OnUserCommand and stop there; the rest go to OnInternalCommand and continue only if no
		/// handler set isHandled.
		/// </summary>
		private bool RaiseCommandEvents(CommandsEventArgs e)
		{
			if (e.nNotify != 0)
			{
				return true;
			}
			int id = e.nID;
			if (e.nID2 > 0)
			{
				id += e.nID2;
			}
			AnnotationCommandEventArgs annotationCommandEventArgs = new AnnotationCommandEventArgs(id);
			if (e.nID < (int)AnnCommandID.FirstCommand)
			{
				this.annotations.OnUserCommand(annotationCommandEventArgs);
				return false;
			}
			this.annotations.OnInternalCommand(annotationCommandEventArgs);
			if (!annotationCommandEventArgs.isHandled)
			{
				return true;
			}
			return false;
		}
		
		private void OnToolBarCommand(object sender, CommandsEventArgs e)
		{
			// A null sender skips raising the events and runs the built-in action directly.
			if (sender != null && !this.RaiseCommandEvents(e))
			{
				return;
			}
			// Opened here and closed after the switch, so each action is one undo step.
			this.annotations.Chart.UndoRedo.BeginOperation();
			AnnCommandID commandId = (AnnCommandID)e.nID;
			switch (commandId)
			{
			case AnnCommandID.Selector:
				// nID2 indexes objectTypes, so 0 sets ObjectType to null.
				this.annotations.List.ObjectType = this.objectTypes[e.nID2];
				break;
			case AnnCommandID.NewRectangle:
			case AnnCommandID.NewCircle:
			case AnnCommandID.NewArrow:
			case AnnCommandID.NewArc:
			case AnnCommandID.NewPicture:
			case AnnCommandID.NewText:
			case AnnCommandID.NewBalloon:
			case AnnCommandID.NewPolygon:
			case AnnCommandID.FillColor:
			case AnnCommandID.BorderColor:
			case AnnCommandID.Attach:
			case AnnCommandID.AttachCenter:
			case AnnCommandID.AttachElastic:
				// These IDs end the operation without changing the list.
				break;
			case AnnCommandID.Cut:
				// Copying comes before deleting, so the clipboard holds the objects that are
				// removed.
				this.annotations.List.CopyToClipboard();
				this.annotations.List.DeleteSelectedObjects();
				this.annotations.OnSelectionDeleted(EventArgs.Empty);
				this.UpdateCommandStates();
				break;
			case AnnCommandID.Copy:
				this.annotations.List.CopyToClipboard();
				this.UpdateCommandStates();
				// Refreshes Paste now that the clipboard has new content.
				this.UpdatePasteCommand();
				break;
			case AnnCommandID.Paste:
				// Pasting runs only when the clipboard holds a StreamRewinder entry; the check
				// also updates the Paste button.
				if (this.UpdatePasteCommand())
				{
					this.annotations.List.PasteFromClipboard();
					this.annotations.OnSelectionChanged(EventArgs.Empty);
					this.UpdateCommandStates();
				}
				break;
			case AnnCommandID.BringToFront:
				this.annotations.List.BringSelectedToFront();
				break;
			case AnnCommandID.SendToBack:
				this.annotations.List.SendSelectedToBack();
				break;
			case AnnCommandID.Group:
				this.annotations.List.GroupSelectedObjects();
				this.annotations.OnSelectionChanged(EventArgs.Empty);
				this.UpdateCommandStates();
				break;
			case AnnCommandID.Ungroup:
				this.annotations.List.UngroupSelectedObjects();
				this.annotations.OnSelectionChanged(EventArgs.Empty);
				this.UpdateCommandStates();
				break;
			case AnnCommandID.FlipVertical:
				// Each flip or rotate is bracketed by UpdateSelection(true) before and
				// UpdateSelection(false) after.
				this.annotations.List.UpdateSelection(true);
				this.annotations.List.Selection.FlipAll(false, -1);
				this.annotations.List.UpdateSelection(false);
				break;
			case AnnCommandID.FlipHorizontal:
				this.annotations.List.UpdateSelection(true);
				this.annotations.List.Selection.FlipAll(true, -1);
				this.annotations.List.UpdateSelection(false);
				break;
			case AnnCommandID.RotateRight:
				this.annotations.List.UpdateSelection(true);
				this.annotations.List.Selection.RotateAll(true, Point.Empty);
				this.annotations.List.UpdateSelection(false);
				break;
			case AnnCommandID.RotateLeft:
				this.annotations.List.UpdateSelection(true);
				this.annotations.List.Selection.RotateAll(false, Point.Empty);
				this.annotations.List.UpdateSelection(false);
				break;
			case AnnCommandID.Detach:
				// The sub-item number is cast straight to AttachMode.
				this.annotations.List.Selection.AttachAll((AttachMode)e.nID2);
				break;
			case AnnCommandID.Lock:
			{
				MenuState state;
				// With Lock checked, the selection gets AllowModify only, which
				// UpdateCommandStates shows as locked; unchecked gives move and modify.
				if (this.commands[(int)AnnCommandID.Lock].Checked)
				{
					state = MenuState.AllowModify;
				}
				else
				{
					state = MenuState.AllowMove | MenuState.AllowModify;
				}
				this.annotations.List.Selection.SetAttributeValue(StdAttr.Enable, 0, state);
				this.UpdateCommandStates();
				break;
			}
			case AnnCommandID.Delete:
				this.annotations.List.DeleteSelectedObjects();
				this.annotations.OnSelectionDeleted(EventArgs.Empty);
				this.UpdateCommandStates();
				break;
			default:
				// LoadPicture is the only ID acted on outside the listed cases.
				if (commandId == AnnCommandID.LoadPicture)
				{
					this.LoadPicture();
				}
				break;
			}
			this.annotations.Chart.UndoRedo.EndOperation("AnnotationToolBar");
		}
		
		private void LoadPicture()
		{
			// Any exception is swallowed so the command does nothing, e.g. a failed cast when the
			// first selected object is not a picture.
			try
			{
				AnnotationPicture annotationPicture = (AnnotationPicture)this.annotations.List.Selection[0];
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = this.annotations.GetString("PictureFilter");
				// The dialog's owner is the form holding the container, which must therefore be a
				// Control.
				if (openFileDialog.ShowDialog(((Control)this.container).FindForm()) == DialogResult.OK)
				{
					annotationPicture.Refresh();
					Stream stream = openFileDialog.OpenFile();
					annotationPicture.LoadImage(stream);
					// In mode 0 the object is also sized to fit after loading.
					if (annotationPicture.Mode == 0)
					{
						annotationPicture.SizeToFit();
					}
					annotationPicture.Refresh();
				}
			}
			catch
			{
			}
		}
		
		internal void MeasureCommandItem(object sender, MeasureItemCmdEventArgs e)
		{
			if ((AnnCommandID)e.Index == AnnCommandID.BorderStyle)
			{
				// Only the BorderStyle item gets a fixed width of 90; other items keep their
				// measured width.
				e.ItemWidth = 90;
			}
		}
		
		internal void DrawCommandItem(object sender, DrawItemCmdEventArgs e)
		{
			// Owner-draws the fill and border color buttons as swatches of the list's current
			// colors and the BorderStyle item as a dash sample; other IDs draw nothing here.
			AnnCommandID commandId = (AnnCommandID)e.Index;
			switch (commandId)
			{
			case AnnCommandID.FillColor:
				this.DrawColorSwatch(e, this.annotations.List.ObjectColor);
				return;
			case AnnCommandID.BorderColor:
				this.DrawColorSwatch(e, this.annotations.List.BorderColor);
				return;
			}
			if (commandId == AnnCommandID.BorderStyle)
			{
				this.DrawBorderStyle(e, commandId);
			}
		}
		
		internal void DrawColorSwatch(DrawItemCmdEventArgs e, Color color)
		{
			Rectangle rectangle = e.Bounds;
			// The swatch is square, sized from the item height.
			rectangle.Width = rectangle.Height;
			// Without state flag 4096 it is inset 3 pixels per side; with it, it is a 5-pixel
			// strip along the bottom. E.g. 20x20 bounds at the origin give 14x14 at (3,3), or 16x5
			// at (2,15).
			if (((int)e.State & 4096) == 0)
			{
				rectangle.Inflate(-3, -3);
			}
			else
			{
				rectangle.X += 2;
				rectangle.Y = rectangle.Bottom - 5;
				rectangle.Width -= 4;
				rectangle.Height = 5;
			}
			SolidBrush solidBrush = new SolidBrush(color);
			e.Graphics.FillRectangle(solidBrush, rectangle);
			e.Graphics.DrawRectangle(SystemPens.ControlDark, rectangle);
			solidBrush.Dispose();
		}
		
		internal void DrawBorderStyle(DrawItemCmdEventArgs e, AnnCommandID commandId)
		{
			// A negative SubIndex means no sub-item, so nothing is drawn.
			if (e.SubIndex < 0)
			{
				return;
			}
			Rectangle rectangle = e.Bounds;
			if (((int)e.State & 4096) != 0)
			{
				rectangle.Width = rectangle.Height;
			}
			Pen pen = new Pen(Color.Black, 2f);
			// SubIndex is used directly as the dash style, e.g. 1 gives DashStyle.Dash.
			pen.DashStyle = (System.Drawing.Drawing2D.DashStyle)e.SubIndex;
			// The line runs across the vertical middle, inset 2 pixels at each end.
			int y = (rectangle.Y + rectangle.Bottom) / 2;
			e.Graphics.DrawLine(pen, rectangle.X + 2, y, rectangle.Right - 2, y);
			pen.Dispose();
		}
		
		private bool UpdatePasteCommand()
		{
			bool canPaste = false;
			// Any clipboard error counts as nothing to paste; with the UI disabled the clipboard
			// is not read and Paste is disabled.
			try
			{
				if (this.annotations.EnableUI)
				{
					canPaste = Clipboard.GetDataObject().GetDataPresent(typeof(StreamRewinder));
				}
			}
			catch
			{
			}
			this.commands[(int)AnnCommandID.Paste].Enabled = canPaste;
			return canPaste;
		}
		
		internal void UpdateCommandStates()
		{
			if (this.annotations.Chart != null)
			{
				// Redraws the chart area under the toolbar so changed button states show.
				this.annotations.Chart.Invalidate(((IDockableBar)this.annotations.ToolBar).ClientRectangle);
			}
			// A type not in the table gives -1 and leaves the Selector check marks as they are.
			int typeIndex = Array.IndexOf(this.objectTypes, this.annotations.List.ObjectType);
			if (typeIndex >= 0)
			{
				this.commands[(int)AnnCommandID.Selector + typeIndex].Checked = true;
			}
			// Starts from move and modify and ANDs in each selected object's Enable attribute,
			// keeping only the rights every object has; enabled drops to false if any object lacks
			// modify. E.g. AllowModify with AllowMove|AllowModify leaves AllowModify: enabled,
			// with Lock checked later.
			MenuState state = MenuState.AllowMove | MenuState.AllowModify;
			bool enabled = this.annotations.List.HasSelection();
			if (enabled)
			{
				foreach (AnnotationObject annotationObject in this.annotations.List.Selection)
				{
					MenuState objectState = (MenuState)annotationObject.GetAttribute(StdAttr.Enable, 0);
					state &= objectState;
					if ((objectState & MenuState.AllowModify) == 0)
					{
						enabled = false;
					}
				}
			}
			// These ranges rely on the command IDs being consecutive between their bounds.
			for (int id = (int)AnnCommandID.BringToFront; id <= (int)AnnCommandID.AttachElastic; id++)
			{
				this.commands[id].Enabled = enabled;
			}
			for (int id = (int)AnnCommandID.Delete; id <= (int)AnnCommandID.LoadPicture; id++)
			{
				this.commands[id].Enabled = enabled;
			}
			this.commands[(int)AnnCommandID.Delete].Enabled = enabled;
			this.commands[(int)AnnCommandID.Cut].Enabled = enabled;
			this.commands[(int)AnnCommandID.Copy].Enabled = enabled;
			// With no selection, state is still move and modify, so both color buttons stay
			// enabled.
			bool canChange = (state & MenuState.AllowModify) != 0;
			this.commands[(int)AnnCommandID.FillColor].Enabled = canChange;
			this.commands[(int)AnnCommandID.BorderColor].Enabled = canChange;
			bool canGroup = this.annotations.List.IsMultiSelection();
			// Palette sync runs for no selection or a single one, using the selected object's
			// colors or else the list's ObjectColor and BorderColor.
			if (!enabled || !canGroup)
			{
				Color fillColor;
				Color borderColor;
				if (enabled)
				{
					AnnotationObject first = this.annotations.List.Selection[0];
					fillColor = first.Color;
					borderColor = first.Border.Color;
				}
				else
				{
					fillColor = this.annotations.List.ObjectColor;
					borderColor = this.annotations.List.BorderColor;
				}
				if (this.container != null)
				{
					Color[] palette = this.container.GetPaletteColors();
					// A color missing from the palette leaves that button's selected sub-item
					// unchanged.
					int colorIndex = Array.IndexOf<Color>(palette, fillColor);
					if (colorIndex >= 0)
					{
						this.commands[(int)AnnCommandID.FillColor].SubCommands.SelectedIndex = colorIndex;
					}
					colorIndex = Array.IndexOf<Color>(palette, borderColor);
					if (colorIndex >= 0)
					{
						this.commands[(int)AnnCommandID.BorderColor].SubCommands.SelectedIndex = colorIndex;
					}
				}
			}
			if (!enabled)
			{
				// With no usable selection, the group, lock and attach states and the change
				// notification below are skipped.
				return;
			}
			bool canUngroup = this.annotations.List.IsGroupSelected();
			this.commands[(int)AnnCommandID.Group].Enabled = canGroup;
			this.commands[(int)AnnCommandID.Ungroup].Enabled = canUngroup;
			// Group shows checked when a group is selected.
			this.commands[(int)AnnCommandID.Group].Checked = canUngroup;
			this.commands[(int)AnnCommandID.Lock].Checked = (state & MenuState.AllowMove) == 0;
			if (!canGroup)
			{
				AnnotationObject selected = this.annotations.List.Selection[0];
				int attachIndex = 0;
				if (selected.IsAttached)
				{
					attachIndex = 1;
				}
				// Checks Detach + 0 for an unattached object and Detach + 1 for an attached one.
				this.commands[(int)AnnCommandID.Detach + attachIndex].Checked = true;
				this.commands[(int)AnnCommandID.ChangeFont].Enabled = selected is AnnotationText;
				this.commands[(int)AnnCommandID.LoadPicture].Enabled = selected is AnnotationPicture;
			}
			((ICommandCollection)this.commands).OnCommandChange(null, -1, -1, -1, -1, false);
		}
		
		internal void ShowContextMenu(Point location, ToolIcon icon)
		{
			// States are refreshed before menu 28 opens at the location in the container's window,
			// so a container must be attached.
			this.UpdateCommandStates();
			((ICommandCollection)this.commands).ShowCommandMenu(null, 28, this.container.Window, location, null, 0, null, null, null, null);
		}
		
		private static readonly string[] PropertyNames = new string[]
		{
			"ToolBar"
		};
		
		private DockableToolBar toolBar;
		
		private CommandCollection commands;
		
		private Annotations annotations;
		
		private IContainerX container;
		
		private int toolBarCommandId;
		
		private Type[] objectTypes;
		
		/// <summary>
		/// One property, "ToolBar", at index 0, the index LoadToolBar passes to ShouldSerialize.
		/// </summary>
		private PropertyManager propertyManager = new PropertyManager(AnnotationToolBar.PropertyNames, new int[1]);
		
		private static class Defaults
		{
			public const int Default = 0;
		}
	}
}
