/*
 * Drives the annotation extension through a test chart and checks what it produces. Objects are
 * added to the chart's list, then clicks, commands, resizes and paints are applied, and the
 * expected pixels, bounds, events and property values are read back. Pixel checks take their
 * coordinates from the plot area or from object bounds fixed just before painting, so each
 * expected colour depends on that geometry. Every chart is disposed by its using block; the export
 * test writes with one chart and imports into a second through a shared stream.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SoftwareFX.WinForms;
using Xunit;

namespace DravoTec.WinForms.Annotation.Tests
{
    public class AnnotationsTests
    {
        /// <summary>
        /// Built from ARGB because a pixel read by GetPixel is an unnamed colour and Color equality
        /// also compares names, so Color.Red itself would never equal a painted pixel; the black in
        /// the paint test is built the same way.
        /// </summary>
        static readonly Color Red = Color.FromArgb(255, 255, 0, 0);

        [Fact]
        public void AttachDocksHiddenToolBarAndChartMenuShowsIt()
        {
            Annotations annotations = new Annotations();
            AnnotationRectangle early = new AnnotationRectangle();
            annotations.List.Add(early);
            // An object added before the annotations belong to a chart has no container; building
            // the chart over these annotations is expected to fill it in and to dock the tool bar
            // hidden.
            Assert.Null(early.Container);
            using (TestChart chart = new TestChart(false, annotations))
            {
                Assert.Same(chart, early.Container);
                Assert.Same(chart, annotations.ToolBar.Parent);
                Assert.False(annotations.ToolBar.Visible);
                // The string indexer finds a tool strip item by Name, so the button for command
                // 25857 must carry its id as its name.
                Assert.Equal("Rectangle", annotations.ToolBar.Items["25857"].Text);

                // A right click opens the chart's context menu, whose Annotation Toolbar item must
                // show the bar and also turn EnableUI on.
                chart.Down(300, 200, MouseButtons.Right);
                ToolStripItem item = chart.Commands.Menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Annotation Toolbar");
                item.PerformClick();
                Assert.True(annotations.ToolBar.Visible);
                Assert.True(annotations.EnableUI);
            }
        }

        [Fact]
        public void ChartMenuItemIsCheckedWhileTheToolBarIsShownAndHidingItRepaintsTheChart()
        {
            using (TestChart chart = new TestChart())
            {
                List<Rectangle> invalidated = new List<Rectangle>();
                // Every invalidated area is collected so that hiding the bar can be required to
                // repaint the whole client rectangle.
                chart.Invalidated += (sender, e) => invalidated.Add(e.InvalidRect);
                chart.Down(300, 200, MouseButtons.Right);
                ToolStripMenuItem item = chart.Commands.Menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Annotation Toolbar");
                Assert.True(item.Checked);
                item.PerformClick();
                Assert.False(chart.Annotations.ToolBar.Visible);
                Assert.Contains(chart.ClientRectangle, invalidated);
                // The menu is opened again and the item looked up afresh, so its Checked state is
                // read after the bar was hidden.
                chart.Down(300, 200, MouseButtons.Right);
                Assert.False(chart.Commands.Menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Annotation Toolbar").Checked);
            }
        }

        [Fact]
        public void PaintPutsObjectsBeforeOrAfterTheSeriesAndHandlesWhileEnabled()
        {
            using (TestChart chart = new TestChart())
            {
                chart.Values = Enumerable.Repeat(50.0, 11).ToArray();
                Rectangle area = chart.PlotArea;
                // Row y is the vertical middle of the plot area, where the flat series of fifty is
                // expected to be drawn; both 10 by 10 boxes straddle it, so the pixel just above y
                // is covered by the series in the box painted before it and stays red in the box
                // painted after it.
                int y = area.Bottom - area.Height / 2;
                AnnotationRectangle under = new AnnotationRectangle { Color = Color.Red, PaintBefore = true, ObjectBounds = new Rectangle(100, y - 5, 10, 10) };
                AnnotationRectangle over = new AnnotationRectangle { Color = Color.Red, ObjectBounds = new Rectangle(200, y - 5, 10, 10) };
                chart.List.Add(under);
                chart.List.Add(over);
                chart.List.SelectObject(over, false, false);
                using (Bitmap bitmap = chart.Paint())
                {
                    Assert.NotEqual(Red, bitmap.GetPixel(105, y - 1));
                    Assert.Equal(Red, bitmap.GetPixel(205, y - 1));
                    // Selecting the over box makes its handles appear: its top-left corner is at
                    // (200, y-5), and the pixel 2 px further out, (198, y-7), must be black.
                    Assert.Equal(Color.FromArgb(255, 0, 0, 0), bitmap.GetPixel(198, y - 7));
                }
                // With EnableUI off the same pixel is no longer black, so handles are painted only
                // while the UI is enabled.
                chart.Annotations.EnableUI = false;
                using (Bitmap bitmap = chart.Paint())
                    Assert.NotEqual(Color.FromArgb(255, 0, 0, 0), bitmap.GetPixel(198, y - 7));
            }
        }

        [Fact]
        public void ResizeMovesObjectsByTheirAnchor()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationRectangle right = new AnnotationRectangle { ObjectBounds = new Rectangle(500, 300, 20, 20) };
                right.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
                AnnotationRectangle stretched = new AnnotationRectangle { ObjectBounds = new Rectangle(100, 100, 50, 20) };
                stretched.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
                chart.List.Add(right);
                chart.List.Add(stretched);
                chart.Paint().Dispose();
                chart.Form.ClientSize = new Size(650, 430);
                chart.Paint().Dispose();
                // Both checks put the growth at 50 pixels across and 30 down: the box anchored
                // right and bottom moves from (500, 300) to (550, 330), and the box anchored left
                // and right keeps its left edge and widens from 50 to 100.
                Assert.Equal(new Point(550, 330), right.ObjectBounds.Location);
                Assert.Equal(100, stretched.Width);
            }
        }

        [Fact]
        public void PlotAreaOnlyObjectsAreClippedToThePlotArea()
        {
            using (TestChart chart = new TestChart())
            {
                Rectangle area = chart.PlotArea;
                // The box starts 20 px left of the plot area and is 40 wide, so half of it lies
                // outside; the pixel 5 px inside must be red and the one 10 px outside must not.
                AnnotationRectangle clipped = new AnnotationRectangle { Color = Color.Red, PlotAreaOnly = true, ObjectBounds = new Rectangle(area.Left - 20, area.Top + 50, 40, 40) };
                chart.List.Add(clipped);
                using (Bitmap bitmap = chart.Paint())
                {
                    Assert.Equal(Red, bitmap.GetPixel(area.Left + 5, area.Top + 70));
                    Assert.NotEqual(Red, bitmap.GetPixel(area.Left - 10, area.Top + 70));
                }
            }
        }

        [Fact]
        public void RenderingAtAnotherDpiScalesTheObjects()
        {
            using (TestChart chart = new TestChart())
            {
                chart.List.Add(new AnnotationRectangle { Color = Color.Red, ObjectBounds = new Rectangle(100, 100, 20, 20) });
                // At 192 DPI, twice 96, the box (100, 100, 20, 20) paints as (200, 200, 40, 40):
                // pixel 235 lies inside it and pixel 115 outside it.
                using (Bitmap bitmap = chart.Paint(192))
                {
                    Assert.Equal(Red, bitmap.GetPixel(235, 235));
                    Assert.NotEqual(Red, bitmap.GetPixel(115, 115));
                }

                // a point-attached object keeps its centre and scales by each direction's DPI
                AnnotationRectangle attached = new AnnotationRectangle { Color = Color.Red, ObjectBounds = new Rectangle(0, 0, 40, 20) };
                chart.List.Add(attached);
                attached.Attach((DataUnit)5.0, (DataUnit)50.0);
                attached.Refresh();
                Rectangle r = attached.ObjectBounds;
                Point centre = new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
                using (Bitmap bitmap = new Bitmap(chart.Width, chart.Height))
                using (GraphicsEx gx = new GraphicsEx(Graphics.FromImage(bitmap)))
                {
                    ((DravoTec.WinForms.Internal.IChartExtension)chart.Annotations).Paint(gx, new Rectangle(Point.Empty, bitmap.Size), false, 192, 96);
                    Assert.Equal(Red, bitmap.GetPixel(centre.X - 30, centre.Y));
                    Assert.NotEqual(Red, bitmap.GetPixel(centre.X, centre.Y - 15));
                }

                // a text scaled for a lower DPI gets its own font back
                AnnotationText text = new AnnotationText("Peak") { ObjectBounds = new Rectangle(300, 100, 80, 30) };
                chart.List.Add(text);
                chart.Paint(48).Dispose();
                // The text never had a font set, so null after a paint at half DPI means the
                // scaled font used for drawing was not stored on the object.
                Assert.Null(text.Font);
            }
        }

        [Fact]
        public void AttachedObjectFollowsTheAxes()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationRectangle box = new AnnotationRectangle();
                chart.List.Add(box);
                box.Attach(2.0, 80.0, 4.0, 40.0);
                box.Refresh();
                Rectangle area = chart.PlotArea;
                // The point (2, 80) is expected one fifth across the plot area, as on an X axis
                // from 0 to 10, and 80 percent up it, as on a Y axis from 0 to 100; the one pixel
                // tolerance covers rounding.
                Assert.Equal(area.Left + area.Width / 5, box.ObjectBounds.Left);
                Assert.InRange(box.ObjectBounds.Top, area.Bottom - area.Height * 80 / 100 - 1, area.Bottom - area.Height * 80 / 100 + 1);

                chart.AxisY.Max = 200;
                box.Refresh();
                // Doubling the Y maximum halves the share of 80, so after Refresh the top sits 40
                // percent up.
                Assert.InRange(box.ObjectBounds.Top, area.Bottom - area.Height * 80 / 200 - 1, area.Bottom - area.Height * 80 / 200 + 1);

                box.Detach();
                chart.AxisY.Max = 100;
                box.Refresh();
                // After Detach the bounds stay where the last Refresh put them, so setting the
                // maximum back does not move the box.
                Assert.InRange(box.ObjectBounds.Top, area.Bottom - area.Height * 80 / 200 - 1, area.Bottom - area.Height * 80 / 200 + 1);
            }
        }

        [Fact]
        public void ClickOnAnObjectRaisesClick()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationRectangle box = new AnnotationRectangle { Color = Color.Red, ObjectBounds = new Rectangle(100, 100, 40, 40) };
                chart.List.Add(box);
                AnnotationObject clicked = null;
                chart.Annotations.Click += (sender, e) => clicked = e.Object;
                // (50, 300) misses the box at (100, 100, 40, 40) and must raise nothing; (120,
                // 120) lies inside it.
                chart.ClickAt(50, 300);
                Assert.Null(clicked);
                chart.ClickAt(120, 120);
                Assert.Same(box, clicked);
            }
        }

        [Fact]
        public void CommandsRaiseUserAndInternalCommandsAndHandledSkipsTheHandler()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationRectangle box = new AnnotationRectangle { Color = Color.Red, ObjectBounds = new Rectangle(100, 100, 40, 40) };
                chart.List.Add(box);
                chart.Down(120, 120);
                chart.Up(120, 120);
                int internalId = 0;
                chart.Annotations.InternalCommand += (sender, e) => { internalId = e.ID; e.Handled = true; };
                chart.Command(25874);
                Assert.Equal(25874, internalId);
                // Marking the internal command handled must keep the extension from acting on it,
                // which the unchanged bounds of the box clicked just before show.
                Assert.Equal(new Rectangle(100, 100, 40, 40), box.ObjectBounds);

                int userId = 0;
                chart.Annotations.UserCommand += (sender, e) => userId = e.ID;
                chart.Annotations.ToolBar.Commands.Add(new Command(100) { Text = "Mine" });
                // Init rebuilds the bar from the added command 100 alone, and running that id must
                // raise UserCommand with it.
                chart.Annotations.ToolBar.Init(new[] { 100 });
                chart.Command(100);
                Assert.Equal(100, userId);
            }
        }

        [Fact]
        public void ExportAndImportBringBackEveryObject()
        {
            MemoryStream stream = new MemoryStream();
            using (TestChart chart = new TestChart())
            {
                AnnotationText text = new AnnotationText("Peak") { TextColor = Color.Blue, Color = Color.Yellow };
                chart.List.Add(text);
                text.Attach((DataUnit)9.0, (DataUnit)92.0);
                chart.List.Add(new AnnotationArrow { ObjectBounds = new Rectangle(10, 20, 30, 40) });
                chart.Export(stream);
            }
            // Export leaves the stream at its end, so it is rewound before the second chart
            // imports it.
            stream.Position = 0;
            using (TestChart chart = new TestChart())
            {
                chart.Import(stream);
                Assert.Equal(2, chart.List.Count);
                AnnotationText text = Assert.IsType<AnnotationText>(chart.List[0]);
                Assert.Equal("Peak", text.Text);
                Assert.Equal(Color.Blue, text.TextColor);
                Assert.Equal(Color.Yellow, text.Color);
                Assert.Equal(new double[] { 9, 92 }, text.AttachInfo.Values);
                Assert.Equal(new Rectangle(10, 20, 30, 40), Assert.IsType<AnnotationArrow>(chart.List[1]).ObjectBounds);
                Assert.True(chart.Annotations.ToolBar.Visible);
            }
        }
    }
}
