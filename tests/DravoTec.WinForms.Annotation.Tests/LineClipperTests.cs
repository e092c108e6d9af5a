/*
 * Checks LineClipper.ClipSegment: it returns true and moves the endpoints onto the rectangle's
 * edges when a segment crosses the rectangle, and returns false when the segment misses it.
 */
using System.Drawing;
using Xunit;

namespace DravoTec.WinForms.Annotation.Tests
{
    public class LineClipperTests
    {
        [Fact]
        public void SegmentIsClippedToTheRectangleOrRejectedWhenItMissesIt()
        {
            // The rectangle spans 10..110 on both axes.
            Rectangle rect = new Rectangle(10, 10, 100, 100);
            Point start = new Point(0, 60), end = new Point(120, 60);
            // The horizontal segment at y=60 crosses both sides, so the ref endpoints are
            // rewritten in place to x=10 and x=110.
            Assert.True(LineClipper.ClipSegment(ref start, ref end, ref rect));
            Assert.Equal(new Point(10, 60), start);
            Assert.Equal(new Point(110, 60), end);

            // This segment never reaches x=10, so it stays entirely to the left of the rectangle.
            start = new Point(0, 20);
            end = new Point(5, 100);
            Assert.False(LineClipper.ClipSegment(ref start, ref end, ref rect));
            // This segment passes the corner: at x=10 it is at y=5, above the top edge, so it
            // misses the rectangle.
            start = new Point(0, 15);
            end = new Point(15, 0);
            Assert.False(LineClipper.ClipSegment(ref start, ref end, ref rect));
        }
    }
}
