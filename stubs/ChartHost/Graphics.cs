// Stand-in for the chart host library: the drawing surface that the host hands to its extensions.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace DravoTec.WinForms
{
    public interface IGraphicsEx : IDisposable
    {
        Graphics Graphics { get; }
        object CurrentObject { get; set; }
        void ReleaseObject();
        GraphicsRegion Clip { get; set; }
        GraphicsRegion CreateRegion(Rectangle rect);
        SizeF MeasureString(string text, Font font, int width, bool typographic);
        void DrawLine(Pen pen, int x1, int y1, int x2, int y2);
        void DrawArc(Pen pen, int x, int y, int width, int height, double startAngle, double sweepAngle);
        void PaintPie(Brush brush, Pen pen, Rectangle rect, double startAngle, double sweepAngle);
        void PaintPolygon(Brush brush, Pen pen, Point[] points);
        void PaintEllipse(Brush brush, Pen pen, int x, int y, int width, int height);
        void PaintRectangle(Brush brush, Pen pen, int x, int y, int width, int height);
        void PaintRectangle(Brush brush, Pen pen, Rectangle rect);
    }

    public sealed class GraphicsRegion : IDisposable
    {
        internal readonly Region Region;

        internal GraphicsRegion(Region region) { Region = region; }

        public void Dispose() { Region.Dispose(); }
    }

    // Paint* fill with the brush and then outline with the pen; either may be null.
    public class GraphicsEx : IGraphicsEx
    {
        private readonly Graphics graphics;

        public GraphicsEx(Graphics graphics) { this.graphics = graphics; }

        public Graphics Graphics { get { return graphics; } }

        // The element being painted.
        public object CurrentObject { get; set; }

        public void ReleaseObject() { CurrentObject = null; }

        public GraphicsRegion Clip
        {
            get { return new GraphicsRegion(graphics.Clip); }
            set { graphics.Clip = value.Region; }
        }

        public GraphicsRegion CreateRegion(Rectangle rect) { return new GraphicsRegion(new Region(rect)); }

        public SizeF MeasureString(string text, Font font, int width, bool typographic)
        {
            StringFormat format = typographic ? StringFormat.GenericTypographic : StringFormat.GenericDefault;
            return width > 0 ? graphics.MeasureString(text, font, width, format) : graphics.MeasureString(text, font, PointF.Empty, format);
        }

        public void DrawLine(Pen pen, int x1, int y1, int x2, int y2) { graphics.DrawLine(pen, x1, y1, x2, y2); }

        public void DrawArc(Pen pen, int x, int y, int width, int height, double startAngle, double sweepAngle)
        {
            graphics.DrawArc(pen, x, y, width, height, (float)startAngle, (float)sweepAngle);
        }

        public void PaintPie(Brush brush, Pen pen, Rectangle rect, double startAngle, double sweepAngle)
        {
            if (brush != null) graphics.FillPie(brush, rect, (float)startAngle, (float)sweepAngle);
            if (pen != null) graphics.DrawPie(pen, rect, (float)startAngle, (float)sweepAngle);
        }

        public void PaintPolygon(Brush brush, Pen pen, Point[] points)
        {
            if (brush != null) graphics.FillPolygon(brush, points);
            if (pen != null) graphics.DrawPolygon(pen, points);
        }

        public void PaintEllipse(Brush brush, Pen pen, int x, int y, int width, int height)
        {
            if (brush != null) graphics.FillEllipse(brush, x, y, width, height);
            if (pen != null) graphics.DrawEllipse(pen, x, y, width, height);
        }

        public void PaintRectangle(Brush brush, Pen pen, int x, int y, int width, int height)
        {
            if (brush != null) graphics.FillRectangle(brush, x, y, width, height);
            if (pen != null) graphics.DrawRectangle(pen, x, y, width, height);
        }

        public void PaintRectangle(Brush brush, Pen pen, Rectangle rect) { PaintRectangle(brush, pen, rect.X, rect.Y, rect.Width, rect.Height); }

        public void Dispose() { graphics.Dispose(); }
    }
}

namespace SoftwareFX.WinForms.Internal
{
    [Flags]
    public enum DrawTextStyles
    {
        None = 0,
        WarpText = 1,
        Clip = 2    // set: the text is not clipped to its rectangle
    }

    public sealed class DrawText : IDisposable
    {
        private readonly SolidBrush brush;
        private readonly StringFormat format;
        private readonly int angle;
        private readonly bool antiAlias;

        // angle is in tenths of a degree.
        public DrawText(Color color, StringAlignment align, StringAlignment lineAlign, DrawTextStyles styles, int angle, bool antiAlias)
        {
            brush = new SolidBrush(color);
            format = new StringFormat { Alignment = align, LineAlignment = lineAlign };
            if ((styles & DrawTextStyles.WarpText) == 0) format.FormatFlags |= StringFormatFlags.NoWrap;
            if ((styles & DrawTextStyles.Clip) != 0) format.FormatFlags |= StringFormatFlags.NoClip;
            this.angle = angle;
            this.antiAlias = antiAlias;
        }

        // Draws the text in the rectangle, rotated about the rectangle's centre.
        public void DrawString(DravoTec.WinForms.IGraphicsEx gx, Font font, string text, ref Rectangle rect)
        {
            if (string.IsNullOrEmpty(text) || font == null)
                return;
            Graphics g = gx.Graphics;
            GraphicsState state = g.Save();
            if (antiAlias) g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            g.TranslateTransform(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f);
            g.RotateTransform(angle / 10f);
            g.DrawString(text, font, brush, new RectangleF(-rect.Width / 2f, -rect.Height / 2f, rect.Width, rect.Height), format);
            g.Restore(state);
        }

        public void Dispose()
        {
            brush.Dispose();
            format.Dispose();
        }
    }
}
