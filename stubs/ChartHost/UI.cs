// Stand-in for the chart host library: drop-down forms and the pickers they are made of.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SoftwareFX.WinForms.Internal.UI
{
    public class DropDownMenuForm : UserControl
    {
        public DravoTec.WinForms.Chart Chart { get; set; }

        public virtual void LoadContainer() { }

        public virtual void LoadState(object state) { }

        public virtual Size RequiredSize { get { return Size; } }
    }

    // A grid of colour cells; the first cell is Transparent (no fill).
    public class HexColorPicker : UserControl
    {
        private static readonly Color[] colors =
        {
            Color.Transparent, Color.Black, Color.DimGray, Color.Gray, Color.Silver, Color.Gainsboro, Color.WhiteSmoke, Color.White,
            Color.DarkRed, Color.Red, Color.OrangeRed, Color.Orange, Color.Gold, Color.Yellow, Color.YellowGreen, Color.LightYellow,
            Color.DarkGreen, Color.Green, Color.SeaGreen, Color.LimeGreen, Color.Lime, Color.Aquamarine, Color.PaleGreen, Color.Honeydew,
            Color.Navy, Color.Blue, Color.RoyalBlue, Color.DodgerBlue, Color.DeepSkyBlue, Color.Cyan, Color.LightBlue, Color.AliceBlue,
            Color.Indigo, Color.Purple, Color.DarkViolet, Color.Magenta, Color.Violet, Color.Pink, Color.Brown, Color.Tan
        };
        private const int Columns = 8;
        private Color selectedColor;
        private bool showLargePicker;

        public HexColorPicker(Color color)
        {
            selectedColor = color;
            DoubleBuffered = true;
            ShowLargePicker = false;
        }

        public event EventHandler OnSelectedColorChanged;

        public bool ShowLargePicker
        {
            get { return showLargePicker; }
            set
            {
                showLargePicker = value;
                Size = new Size(Columns * CellSize + 1, colors.Length / Columns * CellSize + 1);
            }
        }

        public Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                if (value == selectedColor)
                    return;
                selectedColor = value;
                Invalidate();
                if (OnSelectedColorChanged != null)
                    OnSelectedColorChanged(this, EventArgs.Empty);
            }
        }

        private int CellSize { get { return showLargePicker ? 18 : 10; } }

        protected override void OnPaint(PaintEventArgs e)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                Rectangle cell = new Rectangle(i % Columns * CellSize, i / Columns * CellSize, CellSize, CellSize);
                using (Brush brush = new SolidBrush(colors[i]))
                    e.Graphics.FillRectangle(brush, cell);
                e.Graphics.DrawRectangle(colors[i] == selectedColor ? Pens.Red : Pens.Gray, cell);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            int index = e.Y / CellSize * Columns + e.X / CellSize;
            if (e.X < Columns * CellSize && index < colors.Length)
                SelectedColor = colors[index];
        }
    }

    // Family, size and colour of a font.
    public class FontPicker : UserControl
    {
        private readonly ComboBox family = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly NumericUpDown size = new NumericUpDown { Minimum = 1, Maximum = 200 };
        private readonly HexColorPicker color = new HexColorPicker(Color.Black);
        private Font selectedFont;
        private bool updating;
        private bool displayCompact;

        public FontPicker()
        {
            foreach (FontFamily fontFamily in FontFamily.Families)
                family.Items.Add(fontFamily.Name);
            family.SelectedIndexChanged += OnPartChanged;
            size.ValueChanged += OnPartChanged;
            color.OnSelectedColorChanged += delegate { if (SelectedColorChanged != null) SelectedColorChanged(this, EventArgs.Empty); };
            Controls.AddRange(new Control[] { family, size, color });
            DisplayCompact = false;
        }

        public event EventHandler SelectedFontChanged;
        public event EventHandler SelectedColorChanged;

        public bool ShowGradientBackground { get; set; }

        // Compact: family and size on one row, the colours under them.
        public bool DisplayCompact
        {
            get { return displayCompact; }
            set
            {
                displayCompact = value;
                family.SetBounds(0, 0, value ? 130 : 190, 21);
                size.SetBounds(value ? 135 : 0, value ? 0 : 26, 55, 21);
                color.Location = new Point(0, value ? 26 : 52);
            }
        }

        public Font SelectedFont
        {
            get { return selectedFont; }
            set
            {
                selectedFont = value;
                updating = true;
                family.SelectedItem = value.FontFamily.Name;
                size.Value = Math.Max(size.Minimum, Math.Min(size.Maximum, (decimal)value.SizeInPoints));
                updating = false;
                if (SelectedFontChanged != null)
                    SelectedFontChanged(this, EventArgs.Empty);
            }
        }

        public Color SelectedColor
        {
            get { return color.SelectedColor; }
            set { color.SelectedColor = value; }
        }

        private void OnPartChanged(object sender, EventArgs e)
        {
            if (!updating && selectedFont != null && family.SelectedItem != null)
                SelectedFont = new Font((string)family.SelectedItem, (float)size.Value, selectedFont.Style);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (!ShowGradientBackground)
            {
                base.OnPaintBackground(e);
                return;
            }
            using (Brush brush = new LinearGradientBrush(ClientRectangle, Color.White, BackColor, LinearGradientMode.Vertical))
                e.Graphics.FillRectangle(brush, ClientRectangle);
        }
    }

    // A list of values to pick one from.
    public abstract class ValueButton : ComboBox
    {
        protected ValueButton(IEnumerable values)
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (object value in values)
                Items.Add(value);
            SelectedIndex = 0;
        }

        public new event EventHandler SelectedValueChanged;

        public new object SelectedValue
        {
            get { return SelectedItem; }
            set { SelectedItem = value; }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (SelectedValueChanged != null)
                SelectedValueChanged(this, e);
        }
    }

    public class LineStyleButton : ValueButton
    {
        public LineStyleButton() : base(new[] { DashStyle.Solid, DashStyle.Dash, DashStyle.Dot, DashStyle.DashDot, DashStyle.DashDotDot }) { }
    }

    public class LineThicknessButton : ValueButton
    {
        public LineThicknessButton() : base(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }) { }
    }
}

namespace DravoTec.WinForms.Internal.UI
{
    public abstract class MenuContainer
    {
        public abstract ToolStripDropDown CreateDropDown(DravoTec.WinForms.Chart chart);
    }

    // Creates a T for the chart, loads it and hosts it in a drop-down.
    public class MenuContainer<T> : MenuContainer where T : SoftwareFX.WinForms.Internal.UI.DropDownMenuForm, new()
    {
        public override ToolStripDropDown CreateDropDown(DravoTec.WinForms.Chart chart)
        {
            T form = new T();
            form.Chart = chart;
            form.LoadContainer();
            form.LoadState(null);
            ToolStripDropDown dropDown = new ToolStripDropDown { Padding = Padding.Empty };
            dropDown.Items.Add(new ToolStripControlHost(form) { AutoSize = false, Size = form.Size, Margin = Padding.Empty, Padding = Padding.Empty });
            return dropDown;
        }
    }
}
