/*
 * Lets tests drive a chart with the annotation extension attached. The constructor puts the chart
 * on a shown 600 by 400 form, then attaches Annotations. The input helpers call the protected
 * mouse and key handlers directly, without going through the window. Command looks up a toolbar or
 * menu item by the command's id and clicks it. Dispose detaches the extension and then disposes
 * the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DravoTec.WinForms.Annotation.Tests
{
    // The stand-in chart on a shown form, with the annotations added to its extensions,
    // and the mouse and keys sent the way the window sends them.
    sealed class TestChart : Chart, IDisposable
    {
        public readonly Form Form = new Form { ClientSize = new Size(600, 400) };
        public readonly Annotations Annotations;

        public TestChart(bool showToolBar = true, Annotations annotations = null)
        {
            // Passing null builds a fresh Annotations; passing an instance lets the caller inspect
            // or share it.
            Annotations = annotations ?? new Annotations();
            // Fill makes the chart cover the 600 by 400 client area, so test coordinates are in
            // chart pixels.
            Dock = DockStyle.Fill;
            Values = new double[] { 20, 35, 30, 55, 48, 70, 62, 80, 75, 92, 85 };
            Form.Controls.Add(this);
            Annotations.ToolBar.Visible = showToolBar;
            Extensions.Add(Annotations);
            Form.Show();
            // Processes queued window messages so showing and layout finish before any test input
            // arrives.
            Application.DoEvents();
        }

        public AnnotationList List { get { return Annotations.List; } }

        public void Down(int x, int y, MouseButtons button = MouseButtons.Left) { OnMouseDown(new MouseEventArgs(button, 1, x, y, 0)); }
        /// <summary>
        /// The new modifier hides the inherited Move member; the event has no button and zero
        /// clicks.
        /// </summary>
        public new void Move(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0)); }
        public void Up(int x, int y, MouseButtons button = MouseButtons.Left) { OnMouseUp(new MouseEventArgs(button, 1, x, y, 0)); }
        public void ClickAt(int x, int y) { OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
        public void DoubleClickAt(int x, int y) { OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, x, y, 0)); }
        public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); }

        public void Drag(int x0, int y0, int x1, int y1)
        {
            Down(x0, y0);
            // A mouse move at the midpoint comes first; for example, (0,0) to (100,51) moves
            // through (50,25), since integer division truncates.
            Move((x0 + x1) / 2, (y0 + y1) / 2);
            Move(x1, y1);
            Up(x1, y1);
        }

        // Clicks the toolbar button or, when open, the context menu item of the command.
        public void Command(int id)
        {
            // Items are matched by the id's decimal text, and the toolbar is searched before the
            // menu. If neither has a match, item is null and PerformClick throws.
            ToolStripItem item = Find(Annotations.ToolBar.Items, id.ToString()) ?? Find(Annotations.ToolBar.Commands.Menu.Items, id.ToString());
            item.PerformClick();
        }

        static ToolStripItem Find(ToolStripItemCollection items, string name)
        {
            foreach (ToolStripItem item in items)
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                // The search is depth-first into submenus and returns the first match in
                // collection order.
                ToolStripItem found = item.Name == name ? item : menuItem != null ? Find(menuItem.DropDownItems, name) : null;
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The new modifier hides the inherited Paint event; the default resolution is 96 dpi.
        /// </summary>
        public new Bitmap Paint(int dpi = 96) { return Render(dpi); }

        /// <summary>
        /// Because this is an explicit implementation, it runs only through an IDisposable
        /// reference, such as a using statement.
        /// </summary>
        void IDisposable.Dispose()
        {
            Extensions.Remove(Annotations);
            Form.Dispose();
        }
    }
}
