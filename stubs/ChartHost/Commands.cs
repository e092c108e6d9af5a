// Stand-in for the chart host library: commands, the collection that raises them, and their menus.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using DravoTec.WinForms;
using DravoTec.WinForms.Internal.UI;
using SoftwareFX.WinForms.Internal;

namespace SoftwareFX.WinForms.Internal
{
    public class CommandsEventArgs : EventArgs
    {
        public int nID, nID2, nNotify;

        public CommandsEventArgs(int id, int id2, int notify)
        {
            nID = id;
            nID2 = id2;
            nNotify = notify;
        }
    }

    public class DrawItemCmdEventArgs : EventArgs
    {
        public DrawItemCmdEventArgs(Graphics graphics, Rectangle bounds, int index, int state, int subIndex)
        {
            Graphics = graphics;
            Bounds = bounds;
            Index = index;
            State = state;
            SubIndex = subIndex;
        }

        public Graphics Graphics { get; private set; }
        public Rectangle Bounds { get; private set; }
        public int Index { get; private set; }
        public int State { get; private set; }
        public int SubIndex { get; private set; }
    }

    public class MeasureItemCmdEventArgs : EventArgs
    {
        public MeasureItemCmdEventArgs(int index, int itemWidth)
        {
            Index = index;
            ItemWidth = itemWidth;
        }

        public int Index { get; private set; }
        public int ItemWidth { get; set; }
    }

    public interface ICommandCollection
    {
        event EventHandler<CommandsEventArgs> CommandEvent;
        event EventHandler<DrawItemCmdEventArgs> DrawItem;
        event EventHandler<MeasureItemCmdEventArgs> MeasureItem;
        void Init(ResourceSet resources, int imageSize, int firstId, int lastId, int reservedId);
        int ReserveCommands(int count);
        bool DelayedInit(bool reset);
        bool IgnoreDirty { get; set; }
        bool Interactive { get; set; }
        void Remove(int id);
        void OnCommandChange(object sender, int id, int id2, int index, int count, bool redraw);
        ContextMenuStrip ShowCommandMenu(object sender, int index, object window, Point location, object owner, int flags, object state, object images, object font, object parent);
    }

    // An element that takes the commands raised on it, such as a click (nID = -1).
    public interface ICommandContext
    {
        int GetCommandMenu(out string menuDefinition);
        void OnCommandEvent(object sender, CommandsEventArgs e, ref bool handled);
    }
}

namespace SoftwareFX.WinForms
{
    [Flags]
    public enum CommandStyles
    {
        None = 0,
        Toggle = 1,
        Radio = 2,
        Menu = 4,
        DropDown = 8,
        OwnerDraw = 16
    }

    public class SubCommandList : List<int>
    {
        public SubCommandList() { SelectedIndex = -1; }

        public int SelectedIndex { get; set; }
    }

    public class Command
    {
        private bool isChecked, isEnabled;
        internal int Group;             // first id of the command's radio group
        internal Type DropDown;         // the MenuContainer that the command opens
        internal CommandCollection Owner;

        public Command(int id)
        {
            ID = id;
            Text = string.Empty;
            Enabled = true;
            ImageIndex = -1;
            SubCommands = new SubCommandList();
        }

        public int ID { get; private set; }
        public string Text { get; set; }
        public CommandStyles Style { get; set; }
        public int ImageIndex { get; set; }
        public SubCommandList SubCommands { get; private set; }

        // The views of the commands follow Enabled and Checked at once.
        public bool Enabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                if (Owner != null)
                    Owner.OnChanged();
            }
        }

        // Checking a command of a radio group clears the others of the group.
        public bool Checked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                if (value && Group != 0 && Owner != null)
                    foreach (Command other in Owner.Table.Values)
                        if (other != this && other.Group == Group)
                            other.isChecked = false;
                if (Owner != null)
                    Owner.OnChanged();
            }
        }
    }

    public class CommandCollection : ICommandCollection, IDisposable
    {
        internal readonly Dictionary<int, Command> Table = new Dictionary<int, Command>();
        private int firstId, nextReserved;
        private bool changed;
        private Point menuLocation;

        public event EventHandler<CommandsEventArgs> CommandEvent;
        public event EventHandler<DrawItemCmdEventArgs> DrawItem;
        public event EventHandler<MeasureItemCmdEventArgs> MeasureItem;
        internal event EventHandler Changed;

        public Command this[int id] { get { return Table[id]; } }

        // The context menu and the drop-down shown last.
        public ContextMenuStrip Menu { get; private set; }
        public ToolStripDropDown DropDown { get; private set; }

        public bool IgnoreDirty { get; set; }
        public bool Interactive { get; set; }

        public void Add(Command command)
        {
            command.Owner = this;
            Table[command.ID] = command;
            changed = true;
        }

        // Each resource is a command id with "text|styles|extra": the radio group's first id,
        // a menu's sub-command ids (-1: separator) or a drop-down's MenuContainer type.
        void ICommandCollection.Init(ResourceSet resources, int imageSize, int firstId, int lastId, int reservedId)
        {
            this.firstId = firstId;
            nextReserved = reservedId;
            foreach (DictionaryEntry entry in resources)
            {
                int id = int.Parse((string)entry.Key, CultureInfo.InvariantCulture);
                if (id < firstId || id > lastId)
                    continue;
                string[] parts = ((string)entry.Value).Split('|');
                Command command = new Command(id) { Text = parts[0] };
                if (parts.Length > 1 && parts[1].Length > 0)
                    command.Style = (CommandStyles)Enum.Parse(typeof(CommandStyles), parts[1]);
                string extra = parts.Length > 2 ? parts[2] : string.Empty;
                if ((command.Style & CommandStyles.Radio) != 0)
                    command.Group = int.Parse(extra, CultureInfo.InvariantCulture);
                if ((command.Style & CommandStyles.Menu) != 0)
                    foreach (string sub in extra.Split(','))
                        command.SubCommands.Add(int.Parse(sub, CultureInfo.InvariantCulture));
                if ((command.Style & CommandStyles.DropDown) != 0)
                    command.DropDown = Type.GetType(extra, true);
                Add(command);
            }
        }

        int ICommandCollection.ReserveCommands(int count)
        {
            int id = nextReserved;
            foreach (int used in Table.Keys)
                id = Math.Max(id, used + 1);
            nextReserved = id + count;
            return id;
        }

        bool ICommandCollection.DelayedInit(bool reset)
        {
            bool result = changed;
            if (reset)
                changed = false;
            return result;
        }

        void ICommandCollection.Remove(int id)
        {
            Table.Remove(id);
            changed = true;
        }

        void ICommandCollection.OnCommandChange(object sender, int id, int id2, int index, int count, bool redraw) { OnChanged(); }

        internal void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        // Shows the sub-commands of command firstId + index as a context menu.
        ContextMenuStrip ICommandCollection.ShowCommandMenu(object sender, int index, object window, Point location, object owner, int flags, object state, object images, object font, object parent)
        {
            Control control = (Control)window;
            if (Menu != null)
                Menu.Dispose();
            Menu = new ContextMenuStrip();
            menuLocation = location;
            foreach (int id in this[firstId + index].SubCommands)
                Menu.Items.Add(CreateItem(id, control, true));
            Menu.Show(control, location);
            return Menu;
        }

        // A toolbar button or menu item for the command; a click executes it.
        internal ToolStripItem CreateItem(int id, Control owner, bool menuItem)
        {
            if (id < 0)
                return new ToolStripSeparator();
            Command command = this[id];
            ToolStripItem item = menuItem ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
            item.Name = id.ToString(CultureInfo.InvariantCulture);
            UpdateItem(item);
            if (menuItem && (command.Style & CommandStyles.Menu) != 0)
            {
                foreach (int sub in command.SubCommands)
                    ((ToolStripMenuItem)item).DropDownItems.Add(CreateItem(sub, owner, true));
            }
            else
            {
                item.Click += delegate { Execute(id, owner, menuItem ? menuLocation : new Point(item.Bounds.Left, item.Bounds.Bottom)); };
            }
            if ((command.Style & CommandStyles.OwnerDraw) != 0)
            {
                MeasureItemCmdEventArgs measure = new MeasureItemCmdEventArgs(id, 22);
                if (MeasureItem != null)
                    MeasureItem(this, measure);
                item.Padding = new Padding(0, 0, measure.ItemWidth, 0);
                item.Paint += delegate(object sender, PaintEventArgs e)
                {
                    if (DrawItem != null)
                        DrawItem(this, new DrawItemCmdEventArgs(e.Graphics, new Rectangle(item.Width - measure.ItemWidth, 0, item.Height, item.Height), id, 0, -1));
                };
            }
            return item;
        }

        internal void UpdateItem(ToolStripItem item)
        {
            Command command;
            if (!Table.TryGetValue(int.Parse(item.Name, CultureInfo.InvariantCulture), out command))
                return;
            item.Text = command.Text;
            item.Enabled = command.Enabled;
            if (item is ToolStripButton)
                ((ToolStripButton)item).Checked = command.Checked;
            else
                ((ToolStripMenuItem)item).Checked = command.Checked;
            item.Invalidate();
        }

        // What a click does: a drop-down opens under the item; a toggle flips; a radio command
        // raises its group's first id with its offset; any other raises its own id.
        internal void Execute(int id, Control owner, Point location)
        {
            Command command = this[id];
            if (!command.Enabled)
                return;
            if (command.DropDown != null)
            {
                Chart chart = null;
                for (Control control = owner; control != null && chart == null; control = control.Parent)
                    chart = control as Chart;
                if (DropDown != null)
                    DropDown.Dispose();
                DropDown = ((MenuContainer)Activator.CreateInstance(command.DropDown, true)).CreateDropDown(chart);
                DropDown.Show(owner, location);
                return;
            }
            if ((command.Style & CommandStyles.Toggle) != 0)
                command.Checked = !command.Checked;
            int group = id;
            if ((command.Style & CommandStyles.Radio) != 0)
            {
                command.Checked = true;
                group = command.Group;
            }
            if (CommandEvent != null)
                CommandEvent(this, new CommandsEventArgs(group, id - group, 0));
            OnChanged();
        }

        public void Dispose()
        {
            Table.Clear();
            if (Menu != null)
                Menu.Dispose();
            if (DropDown != null)
                DropDown.Dispose();
        }
    }
}
