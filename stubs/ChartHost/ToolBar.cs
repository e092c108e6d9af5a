// Stand-in for the chart host library: a tool bar that the chart docks, with a button per command.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DravoTec.WinForms.Internal;
using SoftwareFX.WinForms;
using SoftwareFX.WinForms.Internal;

namespace DravoTec.WinForms.Internal
{
    public enum BarEvent
    {
        Created = 0,
        Docked = 1,
        CommandsChanged = 2
    }

    public interface IDockableBar
    {
        void BarEvent(BarEvent barEvent, object data);
        Rectangle ClientRectangle { get; }
    }
}

namespace DravoTec.WinForms
{
    public class DockableToolBar : ToolStrip, IDockableBar, IPersistable, IPropertyManagerContainer
    {
        private CommandCollection commands;
        private int[] ids = new int[0];
        private bool shown = true;

        public DockableToolBar()
        {
            GripStyle = ToolStripGripStyle.Hidden;
            LayoutStyle = ToolStripLayoutStyle.Flow;
            Commands = new CommandCollection();
        }

        public DockableToolBar InnerToolBar { get { return this; } }

        public int ZOrder { get; set; }

        // Whether the bar is set to show, even while the chart's form is not shown yet (Control.Visible asks the parents too).
        public new bool Visible
        {
            get { return shown; }
            set
            {
                shown = value;
                base.Visible = value;
            }
        }

        public bool HasItems { get { return Items.Count > 0; } }

        public CommandCollection Commands
        {
            get { return commands; }
            set
            {
                if (commands != null)
                    commands.Changed -= OnCommandsChanged;
                commands = value;
                if (commands != null)
                    commands.Changed += OnCommandsChanged;
            }
        }

        // One button per command id, labelled with the command's text; -1 is a separator.
        public void Init(int[] ids)
        {
            this.ids = ids;
            Items.Clear();
            foreach (int id in ids)
                Items.Add(commands.CreateItem(id, this, false));
        }

        private void OnCommandsChanged(object sender, EventArgs e)
        {
            foreach (ToolStripItem item in Items)
                if (!(item is ToolStripSeparator))
                    commands.UpdateItem(item);
        }

        void IDockableBar.BarEvent(BarEvent barEvent, object data)
        {
            if (barEvent == Internal.BarEvent.CommandsChanged)
                Init(ids);
        }

        Rectangle IDockableBar.ClientRectangle { get { return Bounds; } }

        void IPersistable.Save(IPersistWriter writer) { writer.Write("Visible", Visible); }

        void IPersistable.Load(IPersistReader reader)
        {
            bool visible = Visible;
            if (reader.Read("Visible", ref visible))
                Visible = visible;
        }

        void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            isAnyPropertySet = isAnyPropertyDirty = false;
        }

        void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations) { }
        void IPropertyManagerContainer.ResetDirty() { }
        void IPropertyManagerContainer.MakeSetDirty() { }
    }
}
