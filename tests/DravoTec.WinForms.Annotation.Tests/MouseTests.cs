/*
 * Exercises the annotation extension's mouse and keyboard handling on a TestChart: drawing with
 * each tool, building polygons, selecting, moving and resizing, Escape and Delete, text editing,
 * the context menu, handle hit-testing, and Shift constraints. Input goes through the chart's
 * Down/Move/Up/Drag/Key helpers, or straight to IChartExtension when a modifier key is needed.
 * Each test builds its own chart, and the later steps of a test depend on the selection and bounds
 * left by the earlier steps.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DravoTec.WinForms.Internal;
using Xunit;

namespace DravoTec.WinForms.Annotation.Tests
{
    public class MouseTests
    {
        /// <summary>
        /// Places a red 40x40 box, so a box at (100,100) spans 100..140 on both axes.
        /// </summary>
        static AnnotationRectangle Box(TestChart chart, int x, int y)
        {
            AnnotationRectangle box = new AnnotationRectangle { Color = Color.Red, ObjectBounds = new Rectangle(x, y, 40, 40) };
            chart.List.Add(box);
            return box;
        }

        [Fact]
        public void EachToolDrawsItsObjectInTheCurrentColoursAndReturnsToTheSelector()
        {
            using (TestChart chart = new TestChart())
            {
                // The true call sets the fill and the false call sets the border, as the Orange
                // and Blue assertions below confirm.
                chart.List.SetDisplayColor(Color.Orange, true);
                chart.List.SetDisplayColor(Color.Blue, false);
                Type[] types = { typeof(AnnotationRectangle), typeof(AnnotationCircle), typeof(AnnotationArrow), typeof(AnnotationArc), typeof(AnnotationPicture), typeof(AnnotationText), typeof(AnnotationBalloon) };
                for (int i = 0; i < types.Length; i++)
                {
                    // Tool commands run upward from 25857 in the same order as the types array.
                    // Each drag draws a 60x40 object, shifted 70 to the right each time so it
                    // never overlaps an object drawn earlier.
                    chart.Command(25857 + i);
                    chart.Drag(50 + i * 70, 100, 110 + i * 70, 140);
                    AnnotationObject drawn = chart.List.Last();
                    Assert.IsType(types[i], drawn);
                    Assert.Equal(new Rectangle(50 + i * 70, 100, 60, 40), drawn.ObjectBounds);
                    Assert.Equal(Color.Orange, drawn.Color);
                    Assert.Equal(Color.Blue, drawn.Border.Color);
                    // After each drawing the tool is cleared and 25856 is checked again, ready for
                    // the next command.
                    Assert.Null(chart.List.ObjectType);
                    Assert.True(chart.Annotations.ToolBar.Commands[25856].Checked);
                }
            }
        }

        [Fact]
        public void PolygonTakesAVertexEachClickAndEndsOnDoubleClick()
        {
            using (TestChart chart = new TestChart())
            {
                // Each press and release adds a vertex. The final press at (100,150) followed by a
                // double-click ends the polygon without adding a fifth, duplicate vertex.
                chart.Command(25864);
                chart.Down(100, 100);
                chart.Move(150, 100);
                chart.Up(150, 100);
                chart.Move(150, 150);
                chart.Down(150, 150);
                chart.Up(150, 150);
                chart.Move(100, 150);
                chart.Down(100, 150);
                chart.Up(100, 150);
                chart.Down(100, 150);
                chart.DoubleClickAt(100, 150);
                chart.Up(100, 150);
                AnnotationPolygon polygon = Assert.IsType<AnnotationPolygon>(chart.List.Single());
                Assert.Equal(new[] { new Point(100, 100), new Point(150, 100), new Point(150, 150), new Point(100, 150) }, polygon.Vertices);
                Assert.Null(chart.List.ObjectType);
            }
        }

        [Fact]
        public void SelectorSelectsMovesResizesAndClears()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationRectangle a = Box(chart, 100, 100), b = Box(chart, 250, 100);
                int changes = 0;
                chart.Annotations.SelectionChanged += delegate { changes++; };
                IChartExtension extension = chart.Annotations;

                // A plain click selects a, which enables 25868; a Shift click then adds b.
                chart.Down(120, 120);
                chart.Up(120, 120);
                Assert.Equal(new[] { a }, chart.List.Selection);
                Assert.True(chart.Annotations.ToolBar.Items["25868"].Enabled);
                extension.OnMouseDown(new Point(270, 120), MouseButtons.Left, Keys.Shift);
                extension.OnMouseUp(new Point(270, 120), MouseButtons.Left, Keys.Shift);
                Assert.Equal(new[] { a, b }, chart.List.Selection);

                // A press on empty space clears the selection and disables 25868 again.
                chart.Down(50, 300);
                Assert.Empty(chart.List.Selection);
                Assert.False(chart.Annotations.ToolBar.Items["25868"].Enabled);
                // Selecting a, adding b and clearing give at least three SelectionChanged events.
                Assert.True(changes >= 3);

                // Dragging from inside a by (30,10) moves it from (100,100) to (130,110).
                chart.Drag(120, 120, 150, 130);
                Assert.Equal(new Rectangle(130, 110, 40, 40), a.ObjectBounds);

                // (170,150) is the bottom-right corner of the moved box (130+40, 110+40), so the
                // cursor changes, and a drag of (20,20) from there grows the box to 60x60.
                chart.Move(170, 150);
                Assert.Equal(Cursors.SizeNWSE, chart.Cursor);
                chart.Drag(170, 150, 190, 170);
                Assert.Equal(new Rectangle(130, 110, 60, 60), a.ObjectBounds);
            }
        }

        [Fact]
        public void EscapePutsTheDraggedObjectBackOrRemovesTheDrawnOneAndDeleteRemoves()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationRectangle a = Box(chart, 100, 100);
                chart.Down(120, 120);
                chart.Move(200, 200);
                // Escape pressed mid-drag returns the box to its starting bounds, even though the
                // release comes afterwards at (200,200).
                chart.Key(Keys.Escape);
                chart.Up(200, 200);
                Assert.Equal(new Rectangle(100, 100, 40, 40), a.ObjectBounds);

                // 25858 is the second tool in the order used by the first test. Pressing Escape
                // mid-draw discards the new object and clears the tool.
                chart.Command(25858);
                chart.Down(300, 100);
                chart.Move(350, 150);
                chart.Key(Keys.Escape);
                Assert.Equal(new[] { a }, chart.List);
                Assert.Null(chart.List.ObjectType);

                bool deleted = false;
                chart.Annotations.SelectionDeleted += delegate { deleted = true; };
                // Click to select a, then press Delete to remove it and raise SelectionDeleted.
                chart.Down(120, 120);
                chart.Up(120, 120);
                chart.Key(Keys.Delete);
                Assert.Empty(chart.List);
                Assert.True(deleted);
            }
        }

        [Fact]
        public void ClickInsideTextOpensTheEditorAndSelectingElseStoresTheText()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationText text = new AnnotationText { Text = "Hello", ObjectBounds = new Rectangle(100, 100, 80, 30) };
                chart.List.Add(text);
                AnnotationRectangle other = Box(chart, 300, 100);
                // A click inside the text box activates it and adds its EditBox to the chart's
                // controls.
                chart.Down(105, 105);
                chart.Up(105, 105);
                Assert.True(text.Active);
                Assert.Contains(text.EditBox, chart.Controls.Cast<Control>());

                text.EditBox.Text = "World";
                // Selecting another object deactivates the text and copies the edit box's contents
                // into Text.
                chart.Down(320, 120);
                chart.Up(320, 120);
                Assert.False(text.Active);
                Assert.Equal("World", text.Text);
                Assert.Equal(new[] { other }, chart.List.Selection);
            }
        }

        [Fact]
        public void RightClickSelectsTheObjectAndOpensItsContextMenu()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationRectangle a = Box(chart, 100, 100);
                // A right press selects the object under it and fills the command Menu with as
                // many items as 25884 has sub-commands.
                chart.Down(120, 120, MouseButtons.Right);
                Assert.Equal(new[] { a }, chart.List.Selection);
                ContextMenuStrip menu = chart.Annotations.ToolBar.Commands.Menu;
                Assert.Equal(chart.Annotations.ToolBar.Commands[25884].SubCommands.Count, menu.Items.Count);
                Assert.Equal("Cut", menu.Items["25867"].Text);
                Assert.True(menu.Items["25867"].Enabled);
            }
        }

        [Fact]
        public void HandlesAreHitOnlyOnASelectedModifiableObject()
        {
            // While the box is unselected, even a corner returns NoHit.
            AnnotationRectangle box = new AnnotationRectangle { ObjectBounds = new Rectangle(100, 100, 40, 20) };
            Assert.Equal(HitFlag.NoHit, box.HitTestHandles(new Point(100, 100)));
            box.SetSelected(true);
            // Once selected, each of the eight corner and edge-midpoint positions returns its own
            // flag value, compared as raw numbers; the centre (120,110) still returns NoHit.
            Assert.Equal((HitFlag)0x544, box.HitTestHandles(new Point(100, 100)));
            Assert.Equal((HitFlag)0x143, box.HitTestHandles(new Point(120, 100)));
            Assert.Equal((HitFlag)0x945, box.HitTestHandles(new Point(140, 100)));
            Assert.Equal((HitFlag)0x842, box.HitTestHandles(new Point(140, 110)));
            Assert.Equal(HitFlag.BottomRight | (HitFlag)4, box.HitTestHandles(new Point(140, 120)));
            Assert.Equal((HitFlag)0x243, box.HitTestHandles(new Point(120, 120)));
            Assert.Equal((HitFlag)0x645, box.HitTestHandles(new Point(100, 120)));
            Assert.Equal((HitFlag)0x442, box.HitTestHandles(new Point(100, 110)));
            Assert.Equal(HitFlag.NoHit, box.HitTestHandles(new Point(120, 110)));

            // After Flip(false) the bottom-left point returns a different value. Turning AllowMove
            // off leaves that value unchanged, while turning AllowModify off gives NoHit.
            box.Flip(false);
            Assert.Equal((HitFlag)0xA45, box.HitTestHandles(new Point(100, 120)));
            box.AllowMove = false;
            Assert.Equal((HitFlag)0xA45, box.HitTestHandles(new Point(100, 120)));
            box.AllowModify = false;
            Assert.Equal(HitFlag.NoHit, box.HitTestHandles(new Point(100, 120)));
        }

        [Fact]
        public void ShiftConstrainsAMoveToOneAxisAndAResizeToASquare()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationRectangle a = Box(chart, 100, 100);
                IChartExtension extension = chart.Annotations;
                // A plain click selects a first. The Shift drag that follows moves by (30,10) but
                // keeps only the larger x component, giving (130,100).
                extension.OnMouseDown(new Point(120, 120), MouseButtons.Left, Keys.None);
                extension.OnMouseUp(new Point(120, 120), MouseButtons.Left, Keys.None);
                extension.OnMouseDown(new Point(120, 120), MouseButtons.Left, Keys.Shift);
                extension.OnMouseMove(new Point(150, 130), MouseButtons.Left, Keys.Shift);
                extension.OnMouseUp(new Point(150, 130), MouseButtons.Left, Keys.Shift);
                Assert.Equal(new Rectangle(130, 100, 40, 40), a.ObjectBounds);

                // (170,140) is the bottom-right corner of the moved box. A Shift resize by (20,10)
                // applies the larger delta to both sides, giving a 60x60 square.
                extension.OnMouseDown(new Point(170, 140), MouseButtons.Left, Keys.Shift);
                extension.OnMouseMove(new Point(190, 150), MouseButtons.Left, Keys.Shift);
                extension.OnMouseUp(new Point(190, 150), MouseButtons.Left, Keys.Shift);
                Assert.Equal(new Rectangle(130, 100, 60, 60), a.ObjectBounds);
            }
        }

        [Fact]
        public void DraggingAPolygonVertexMovesOnlyThatVertexAndEscapeRepaintsAMovedPolygonBack()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationPolygon polygon = new AnnotationPolygon(new[] { new Point(100, 100), new Point(200, 100), new Point(150, 200) }) { Color = Color.Red };
                chart.List.Add(polygon);
                // A click inside the triangle selects it so its vertex handles can be dragged.
                chart.Down(150, 130);
                chart.Up(150, 130);
                // Only the (200,100) vertex moves, to (220,80), and ObjectBounds is recomputed
                // from all vertices as FromLTRB(100,80,220,200).
                chart.Drag(200, 100, 220, 80);
                Assert.Equal(new[] { new Point(100, 100), new Point(220, 80), new Point(150, 200) }, polygon.Vertices);
                Assert.Equal(Rectangle.FromLTRB(100, 80, 220, 200), polygon.ObjectBounds);

                // A press on the body followed by a move of 40 to the right shifts every vertex,
                // so vertex 0 goes from (100,100) to (140,100).
                chart.Down(125, 150);
                chart.Move(165, 150);
                Assert.Equal(new Point(140, 100), polygon.Vertices[0]);
                Rectangle repainted = Rectangle.Empty;
                // Collects the union of every rectangle the chart invalidates from here on.
                chart.Invalidated += (sender, e) => repainted = Rectangle.Union(repainted, e.InvalidRect);
                chart.Key(Keys.Escape);
                // Escape invalidates the whole client area, and the release that follows leaves
                // the polygon at its original place.
                Assert.Equal(chart.ClientRectangle, repainted);
                chart.Up(165, 150);
                Assert.Equal(new Point(100, 100), polygon.Vertices[0]);
            }
        }
    }
}
