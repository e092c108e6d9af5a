/*
 * Drives a TestChart's annotation extension through its toolbar and context-menu commands, then
 * checks the annotation list, its selection and the enabled state of the commands. Helpers place a
 * red 40x20 object, select it with a left press and release (optionally with Shift), open the
 * context menu with a right press before running a command, and pull a control out of a command's
 * drop-down. Each test builds its own chart inside a using block. The system clipboard is the only
 * state shared across tests, and the first test clears it before relying on it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using DravoTec.WinForms.Internal;
using SoftwareFX.WinForms.Internal.UI;
using Xunit;

namespace DravoTec.WinForms.Annotation.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Every object gets the same 40x20 size and red fill, so later assertions on bounds and
        /// colour can be checked against these fixed values.
        /// </summary>
        static AnnotationObject Add(TestChart chart, AnnotationObject item, int x, int y)
        {
            item.Color = Color.Red;
            item.ObjectBounds = new Rectangle(x, y, 40, 20);
            chart.List.Add(item);
            return item;
        }

        /// <summary>
        /// Goes through the IChartExtension interface rather than the chart's mouse helpers so a
        /// modifier key can be passed. A Shift press on a second object adds it to the existing
        /// selection, which the ordering and state tests rely on.
        /// </summary>
        static void Select(TestChart chart, int x, int y, bool shift = false)
        {
            IChartExtension extension = chart.Annotations;
            extension.OnMouseDown(new Point(x, y), MouseButtons.Left, shift ? Keys.Shift : Keys.None);
            extension.OnMouseUp(new Point(x, y), MouseButtons.Left, shift ? Keys.Shift : Keys.None);
        }

        // Opens the context menu on the object at (x, y) and clicks the command in it.
        static void MenuCommand(TestChart chart, int x, int y, int id)
        {
            chart.Down(x, y, MouseButtons.Right);
            chart.Command(id);
        }

        /// <summary>
        /// Runs the command to show its drop-down, takes the control hosted in the first drop-down
        /// item, and returns that control's first child of type T. First throws if the hosted
        /// control has no such child.
        /// </summary>
        static T DropDown<T>(TestChart chart, int id) where T : Control
        {
            chart.Command(id);
            Control form = ((ToolStripControlHost)chart.Annotations.ToolBar.Commands.DropDown.Items[0]).Control;
            return form.Controls.OfType<T>().First();
        }

        [Fact]
        public void CutCopyPasteAndDeleteWorkThroughTheClipboard()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationObject a = Add(chart, new AnnotationRectangle(), 100, 100);
                // With an empty clipboard the first 25869 has nothing to act on, so the list stays
                // at one object and the button reports disabled.
                Clipboard.Clear();
                Select(chart, 120, 110);
                chart.Command(25869);
                Assert.Single(chart.List);
                Assert.False(chart.Annotations.ToolBar.Items["25869"].Enabled);

                // Once 25868 has run on the selection, 25869 becomes enabled.
                chart.Command(25868);
                Assert.True(chart.Annotations.ToolBar.Items["25869"].Enabled);
                chart.Command(25869);
                Assert.Equal(2, chart.List.Count);
                // The new object is offset by 10 on both axes, from (100,100) to (110,110), and
                // keeps the red fill.
                Assert.Equal(new Rectangle(110, 110, 40, 20), chart.List[1].ObjectBounds);
                Assert.Equal(Color.Red, chart.List[1].Color);

                int deleted = 0;
                chart.Annotations.SelectionDeleted += delegate { deleted++; };
                // (145,125) lies inside the new object (110..150 x 110..130) but outside the
                // original (100..140 x 100..120), so only the second object is under the right
                // click.
                MenuCommand(chart, 145, 125, 25867);
                Assert.Equal(new[] { a }, chart.List);
                MenuCommand(chart, 120, 110, 25883);
                Assert.Empty(chart.List);
                // One SelectionDeleted event is raised per removal: one for the menu command at
                // (145,125) and one for 25883.
                Assert.Equal(2, deleted);
            }
        }

        [Fact]
        public void OrderGroupFlipAndRotateWorkOnTheSelection()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationObject a = Add(chart, new AnnotationRectangle(), 100, 100), b = Add(chart, new AnnotationArrow(), 300, 100);
                Select(chart, 120, 110);
                // The list starts as a, b; with a selected, 25870 gives b, a and 25871 restores a,
                // b.
                chart.Command(25870);
                Assert.Equal(new[] { b, a }, chart.List);
                chart.Command(25871);
                Assert.Equal(new[] { a, b }, chart.List);

                // The 40x20 box at (100,100) becomes a 20x40 box around the same centre (120,110),
                // so its top-left is (110,90). Normalize is used because the corners may come back
                // swapped; 25877 then restores the original box.
                chart.Command(25876);
                Assert.Equal(new Rectangle(110, 90, 20, 40), a.ObjectBounds.Normalize());
                chart.Command(25877);
                Assert.Equal(new Rectangle(100, 100, 40, 20), a.ObjectBounds.Normalize());

                // Shift adds b to the selection alongside a.
                Select(chart, 320, 110, true);
                // Only the horizontal edges of b swap. FromLTRB(340,100,300,120) has Left greater
                // than Right, giving a width of -40, while y stays unchanged.
                chart.Command(25874);
                Assert.Equal(Rectangle.FromLTRB(340, 100, 300, 120), b.ObjectBounds);
                chart.Command(25872);
                AnnotationGroup group = Assert.IsType<AnnotationGroup>(chart.List.Single());
                Assert.Equal(new[] { a, b }, group.List);
                Rectangle g = group.ObjectBounds;
                // Drags the group's bottom-right corner outward by the group's own size, which
                // doubles the group while its top-left stays fixed. The child a scales about the
                // group origin, so a left of 100 maps to g.X + 2*(100 - g.X) = 2*100 - g.X, and
                // its size doubles to 80x40.
                chart.Drag(g.Right, g.Bottom, g.Right + g.Width, g.Bottom + g.Height);
                Assert.Equal(new Rectangle(2 * 100 - g.X, 2 * 100 - g.Y, 80, 40), a.ObjectBounds.Normalize());
                // 25873 on the group leaves two items in the list again.
                chart.Command(25873);
                Assert.Equal(2, chart.List.Count);
            }
        }

        [Fact]
        public void AttachModesAndLockApplyToTheSelection()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationObject a = Add(chart, new AnnotationRectangle(), 100, 100);
                // Each menu command is applied to the object under the right click at (120,110).
                MenuCommand(chart, 120, 110, 25880);
                Assert.Equal(AttachMode.Point, a.AttachInfo.Attachment);
                MenuCommand(chart, 120, 110, 25881);
                Assert.Equal(AttachMode.Elastic, a.AttachInfo.Attachment);
                MenuCommand(chart, 120, 110, 25879);
                Assert.False(a.IsAttached);

                // After 25882 a drag starting at (120,110) leaves the bounds unchanged; running
                // 25882 a second time turns AllowMove back on.
                MenuCommand(chart, 120, 110, 25882);
                Assert.False(a.AllowMove);
                chart.Drag(120, 110, 200, 200);
                Assert.Equal(new Rectangle(100, 100, 40, 20), a.ObjectBounds);
                MenuCommand(chart, 120, 110, 25882);
                Assert.True(a.AllowMove);
            }
        }

        [Fact]
        public void DropDownsSetColoursBorderAndFontOfTheSelection()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationObject a = Add(chart, new AnnotationRectangle(), 100, 100);
                AnnotationText text = (AnnotationText)Add(chart, new AnnotationText(), 300, 100);
                Select(chart, 120, 110);
                // Each DropDown call reruns its command. The value set on the picker is applied to
                // the current selection, here a. The fill colour also becomes the list's
                // ObjectColor.
                DropDown<HexColorPicker>(chart, 25865).SelectedColor = Color.Green;
                DropDown<HexColorPicker>(chart, 25866).SelectedColor = Color.Blue;
                Assert.Equal(Color.Green, a.Color);
                Assert.Equal(Color.Blue, a.Border.Color);
                Assert.Equal(Color.Green, chart.List.ObjectColor);

                // A right press reselects a before each drop-down. Both calls open 25885, taking
                // the style button in the first call and the thickness button in the second.
                chart.Down(120, 110, MouseButtons.Right);
                DropDown<LineStyleButton>(chart, 25885).SelectedValue = DashStyle.Dot;
                chart.Down(120, 110, MouseButtons.Right);
                DropDown<LineThicknessButton>(chart, 25885).SelectedValue = 3;
                Assert.Equal(DashStyle.Dot, a.Border.Style);
                Assert.Equal(3, a.Border.Width);

                // A right press at the text box's top-left corner (300,100) makes the text object
                // the target of 25886.
                chart.Down(300, 100, MouseButtons.Right);
                FontPicker picker = DropDown<FontPicker>(chart, 25886);
                picker.SelectedFont = new Font(FontFamily.GenericSerif, 20f);
                picker.SelectedColor = Color.Red;
                Assert.Equal(20f, text.Font.Size);
                Assert.Equal(Color.Red, text.TextColor);
            }
        }

        [Fact]
        public void CommandStatesFollowTheSelection()
        {
            using (TestChart chart = new TestChart())
            {
                Add(chart, new AnnotationRectangle(), 100, 100);
                Add(chart, new AnnotationText(), 200, 100);
                Add(chart, new AnnotationPicture(), 300, 100);
                SoftwareFX.WinForms.CommandCollection commands = chart.Annotations.ToolBar.Commands;
                Select(chart, 120, 110);
                // With only the rectangle selected, 25873, 25886 and 25887 are all disabled.
                Assert.False(commands[25873].Enabled || commands[25886].Enabled || commands[25887].Enabled);
                // (199,99) is one pixel above and to the left of the text box at (200,100), and
                // afterwards 25886 is expected to be enabled while 25887 stays disabled.
                Select(chart, 199, 99);
                Assert.True(commands[25886].Enabled);
                Assert.False(commands[25887].Enabled);
                Select(chart, 320, 110);
                Assert.True(commands[25887].Enabled);
                // Shift adds the rectangle to the selected picture. 25872 is enabled, but 25873
                // only becomes enabled after 25872 has run.
                Select(chart, 120, 110, true);
                Assert.True(commands[25872].Enabled);
                Assert.False(commands[25873].Enabled);
                chart.Command(25872);
                Assert.True(commands[25873].Enabled);
            }
        }
    }

    static class RectangleExtensions
    {
        /// <summary>
        /// Rebuilds the rectangle from the minimum and maximum of its edges so that negative widths
        /// or heights become positive. For example, FromLTRB(340,100,300,120) becomes
        /// (300,100,40,20).
        /// </summary>
        public static Rectangle Normalize(this Rectangle r)
        {
            return Rectangle.FromLTRB(System.Math.Min(r.Left, r.Right), System.Math.Min(r.Top, r.Bottom), System.Math.Max(r.Left, r.Right), System.Math.Max(r.Top, r.Bottom));
        }
    }
}
