// Stand-in for the chart host library: a plain line chart that loads extensions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DravoTec.WinForms.Internal;
using SoftwareFX.WinForms;
using SoftwareFX.WinForms.Internal;

namespace DravoTec.WinForms.Internal
{
    public interface IContainerX
    {
        Rectangle PlotArea { get; }
        object Window { get; }
        CommandCollection Commands { get; }
        bool SolveAttach(AttachOperation operation, ref int x, ref int y, ref double valueX, ref double valueY, AxisX axisX, AxisY axisY);
        IGraphicsEx CreateGraphics();
        void Invalidate(Rectangle rect);
        Font DefaultFont();
        string GetExtensionUIIdPrefix(object extension);
        void AddBar(DockableToolBar bar, bool floating);
        void RemoveBar(DockableToolBar bar);
        Color[] GetPaletteColors();
    }

    // What the chart calls on each of its extensions.
    public interface IChartExtension
    {
        void Attach(IContainerX container);
        void Detach();
        void Paint(IGraphicsEx graphics, Rectangle bounds, bool paintBefore, int dpiX, int dpiY);
        IHitTestElement HitTest(Point point);
        bool OnMouseDown(Point point, MouseButtons buttons, Keys modifiers);
        bool OnMouseMove(Point point, MouseButtons buttons, Keys modifiers);
        bool OnMouseUp(Point point, MouseButtons buttons, Keys modifiers);
        bool OnMouseDoubleClick(Point point, MouseButtons buttons, Keys modifiers);
        bool OnKeyDown(Keys key);
    }
}

namespace DravoTec.WinForms
{
    // Keeps the names of the operations; undoes nothing.
    public class UndoRedo
    {
        public readonly List<string> Operations = new List<string>();

        public void BeginOperation() { }

        public void EndOperation(string name) { Operations.Add(name); }
    }

    // Adding an extension attaches it to the chart, removing it detaches it.
    public class ExtensionCollection : Collection<object>
    {
        private readonly Chart chart;

        internal ExtensionCollection(Chart chart) { this.chart = chart; }

        protected override void InsertItem(int index, object item)
        {
            base.InsertItem(index, item);
            ((IChartExtension)item).Attach(chart);
            chart.Invalidate();
        }

        protected override void RemoveItem(int index)
        {
            ((IChartExtension)this[index]).Detach();
            base.RemoveItem(index);
            chart.Invalidate();
        }
    }

    public class Chart : UserControl, IContainerX
    {
        public const int ContextMenuCommand = 29474;
        private static readonly Color[] palette =
        {
            Color.Transparent, Color.Black, Color.White, Color.Red, Color.Green, Color.Blue, Color.Yellow, Color.Orange, Color.Purple, Color.Gray
        };
        private double[] values = new double[0];

        public Chart()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            AxisX = new AxisX { Min = 0, Max = 10 };
            AxisY = new AxisY { Min = 0, Max = 100 };
            Extensions = new ExtensionCollection(this);
            Commands = new CommandCollection();
            Commands.Add(new Command(ContextMenuCommand) { Text = "Chart", Style = CommandStyles.Menu });
            UndoRedo = new UndoRedo();
        }

        public AxisX AxisX { get; private set; }
        public AxisY AxisY { get; private set; }
        public ExtensionCollection Extensions { get; private set; }
        public CommandCollection Commands { get; private set; }
        public UndoRedo UndoRedo { get; private set; }

        // The sample values, one a unit of the X axis from its minimum.
        public double[] Values
        {
            get { return values; }
            set
            {
                values = value;
                Invalidate();
            }
        }

        // The client area less the docked bars and the room for the axis labels.
        public Rectangle PlotArea
        {
            get
            {
                int top = 0;
                foreach (Control control in Controls)
                    if (control.Dock == DockStyle.Top && control.Visible)
                        top = Math.Max(top, control.Bottom);
                Rectangle area = Rectangle.FromLTRB(40, top + 10, ClientSize.Width - 10, ClientSize.Height - 25);
                return area.Width > 0 && area.Height > 0 ? area : Rectangle.Empty;
            }
        }

        object IContainerX.Window { get { return this; } }

        // Maps between plot-area pixels and axis values (PixelsToValues, ValuesToPixels).
        public bool SolveAttach(AttachOperation operation, ref int x, ref int y, ref double valueX, ref double valueY, AxisX axisX, AxisY axisY)
        {
            Rectangle area = PlotArea;
            if (area.IsEmpty)
                return false;
            Axis ax = axisX ?? AxisX, ay = axisY ?? AxisY;
            if (operation == AttachOperation.PixelsToValues)
            {
                valueX = ax.Min + (x - area.Left) * (ax.Max - ax.Min) / area.Width;
                valueY = ay.Min + (area.Bottom - y) * (ay.Max - ay.Min) / area.Height;
            }
            else
            {
                x = area.Left + (int)Math.Round((valueX - ax.Min) * area.Width / (ax.Max - ax.Min));
                y = area.Bottom - (int)Math.Round((valueY - ay.Min) * area.Height / (ay.Max - ay.Min));
            }
            return true;
        }

        IGraphicsEx IContainerX.CreateGraphics() { return new GraphicsEx(CreateGraphics()); }

        void IContainerX.Invalidate(Rectangle rect)
        {
            if (rect.IsEmpty)
                Invalidate();
            else
                Invalidate(rect);
        }

        Font IContainerX.DefaultFont() { return Font; }

        string IContainerX.GetExtensionUIIdPrefix(object extension) { return "Extension" + Extensions.IndexOf(extension); }

        void IContainerX.AddBar(DockableToolBar bar, bool floating)
        {
            bar.Dock = DockStyle.Top;
            Controls.Add(bar);
        }

        void IContainerX.RemoveBar(DockableToolBar bar) { Controls.Remove(bar); }

        Color[] IContainerX.GetPaletteColors() { return palette; }

        // The plot area depends on the docked bars: repaint whole when they are shown, hidden, added or removed.
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            PaintChart(new GraphicsEx(e.Graphics), ClientRectangle, 0);
        }

        // Renders the chart into a bitmap at the given DPI; the extensions scale their objects to it.
        public Bitmap Render(int dpi)
        {
            float scale;
            using (Graphics screen = CreateGraphics())
                scale = dpi / screen.DpiX;
            Bitmap bitmap = new Bitmap((int)(ClientSize.Width * scale), (int)(ClientSize.Height * scale));
            bitmap.SetResolution(dpi, dpi);
            using (GraphicsEx gx = new GraphicsEx(Graphics.FromImage(bitmap)))
            {
                gx.Graphics.Clear(BackColor);
                PaintChart(gx, new Rectangle(Point.Empty, bitmap.Size), dpi);
            }
            return bitmap;
        }

        private void PaintChart(GraphicsEx gx, Rectangle bounds, int dpi)
        {
            PaintExtensions(gx, bounds, true, dpi);
            Rectangle area = PlotArea;
            if (!area.IsEmpty)
            {
                Graphics g = gx.Graphics;
                var state = g.Save();
                g.ScaleTransform((float)bounds.Width / Math.Max(1, ClientSize.Width), (float)bounds.Height / Math.Max(1, ClientSize.Height));
                g.DrawRectangle(Pens.Gray, area);
                g.DrawString(AxisY.Max.ToString(), Font, Brushes.Black, 2, area.Top);
                g.DrawString(AxisY.Min.ToString(), Font, Brushes.Black, 2, area.Bottom - Font.Height);
                g.DrawString(AxisX.Min.ToString(), Font, Brushes.Black, area.Left, area.Bottom + 4);
                g.DrawString(AxisX.Max.ToString(), Font, Brushes.Black, area.Right - 20, area.Bottom + 4);
                if (values.Length > 1)
                {
                    Point[] points = new Point[values.Length];
                    for (int i = 0; i < values.Length; i++)
                    {
                        int x = 0, y = 0;
                        double vx = AxisX.Min + i, vy = values[i];
                        SolveAttach(AttachOperation.ValuesToPixels, ref x, ref y, ref vx, ref vy, null, null);
                        points[i] = new Point(x, y);
                    }
                    using (Pen pen = new Pen(Color.SteelBlue, 2))
                        g.DrawLines(pen, points);
                }
                g.Restore(state);
            }
            PaintExtensions(gx, bounds, false, dpi);
        }

        private void PaintExtensions(IGraphicsEx gx, Rectangle bounds, bool paintBefore, int dpi)
        {
            foreach (object extension in Extensions)
                ((IChartExtension)extension).Paint(gx, bounds, paintBefore, dpi, dpi);
        }

        // Mouse and keys go to the extensions first, until one takes them.
        private bool ToExtensions(Func<IChartExtension, bool> handler)
        {
            foreach (object extension in Extensions)
                if (handler((IChartExtension)extension))
                    return true;
            return false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (!ToExtensions(x => x.OnMouseDown(e.Location, e.Button, ModifierKeys)) && e.Button == MouseButtons.Right)
                ((ICommandCollection)Commands).ShowCommandMenu(this, ContextMenuCommand, this, e.Location, null, 0, null, null, null, null);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ToExtensions(x => x.OnMouseMove(e.Location, e.Button, ModifierKeys));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            ToExtensions(x => x.OnMouseUp(e.Location, e.Button, ModifierKeys));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            ToExtensions(x => x.OnMouseDoubleClick(e.Location, e.Button, ModifierKeys));
        }

        // A click goes to the element under the mouse as command -1.
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            foreach (object extension in Extensions)
            {
                ICommandContext element = ((IChartExtension)extension).HitTest(e.Location) as ICommandContext;
                bool handled = false;
                if (element != null)
                    element.OnCommandEvent(this, new CommandsEventArgs(-1, 0, 0), ref handled);
                if (handled)
                    return;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            e.Handled = ToExtensions(x => x.OnKeyDown(e.KeyCode));
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Escape || base.IsInputKey(keyData);
        }

        // Each persistable extension is written and read back through the binary persistence.
        public void Export(Stream stream)
        {
            PersistBinaryWrite writer = new PersistBinaryWrite(stream);
            writer.Start(this, "Chart");
            for (int i = 0; i < Extensions.Count; i++)
                if (Extensions[i] is IPersistable)
                    writer.WriteObject("Extension" + i, Extensions[i], Extensions[i].GetType());
        }

        public void Import(Stream stream)
        {
            PersistBinaryRead reader = new PersistBinaryRead(stream);
            reader.Start(this, "Chart");
            for (int i = 0; i < Extensions.Count; i++)
            {
                bool found;
                if (Extensions[i] is IPersistable)
                    reader.ReadObject("Extension" + i, Extensions[i], Extensions[i].GetType(), out found);
            }
            Invalidate();
        }
    }
}
