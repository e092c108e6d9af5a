/*
 * Paints pictures and balloons on a TestChart and checks individual pixels, then round-trips both
 * through save and load. A 10x10 red-and-blue image shows where the image lands in each picture
 * mode. Borders are made transparent so that the sampled pixels show only the fill or the image.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SoftwareFX.WinForms.Internal;
using Xunit;

namespace DravoTec.WinForms.Annotation.Tests
{
    public class PictureBalloonTests
    {
        /// <summary>
        /// Built with FromArgb because the colour returned by GetPixel is unnamed, and Color
        /// equality also compares names, so the named Color.Red would not match it.
        /// </summary>
        static readonly Color Red = Color.FromArgb(255, 255, 0, 0), Blue = Color.FromArgb(255, 0, 0, 255);

        // A 10x10 image, red on the left half and blue on the right.
        static AnnotationPicture Picture()
        {
            AnnotationPicture picture = new AnnotationPicture { ObjectBounds = new Rectangle(100, 100, 20, 20) };
            // A transparent border keeps the edge pixels from hiding the image colours.
            picture.Border.Color = Color.Transparent;
            using (Bitmap image = new Bitmap(10, 10))
            using (Graphics g = Graphics.FromImage(image))
            {
                g.FillRectangle(Brushes.Red, 0, 0, 5, 10);
                g.FillRectangle(Brushes.Blue, 5, 0, 5, 10);
                MemoryStream stream = new MemoryStream();
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                picture.LoadImage(stream);
            }
            return picture;
        }

        [Fact]
        public void PicturePaintsByModeAndIsHitOverItsWholeArea()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationPicture picture = Picture();
                chart.List.Add(picture);
                using (Bitmap bitmap = chart.Paint())
                {
                    // In the default mode the 10x10 image occupies 100..110: x=102 is red, x=107
                    // is blue, and x=112 lies past the image.
                    Assert.Equal(Red, bitmap.GetPixel(102, 105));
                    Assert.Equal(Blue, bitmap.GetPixel(107, 105));
                    Assert.NotEqual(Red, bitmap.GetPixel(112, 105));
                }
                // Tile repeats the image, so 112..117 is a second copy: x=112 is red and x=117 is
                // blue.
                picture.Mode = AnnImageMode.Tile;
                using (Bitmap bitmap = chart.Paint())
                {
                    Assert.Equal(Red, bitmap.GetPixel(112, 115));
                    Assert.Equal(Blue, bitmap.GetPixel(117, 115));
                }
                // Stretch scales the image to 20x20, so the red half covers 100..110 and x=106 is
                // red while x=117 is blue.
                picture.Mode = AnnImageMode.Stretch;
                using (Bitmap bitmap = chart.Paint())
                {
                    Assert.Equal(Red, bitmap.GetPixel(106, 115));
                    Assert.Equal(Blue, bitmap.GetPixel(117, 115));
                }
                // HitTestPixels at (115,115) reports a hit inside the picture.
                Assert.NotEqual(HitFlag.NoHit, picture.HitTestPixels(new Point(115, 115)));

                // SizeToFit keeps the location and sets the size to the image's own 10x10.
                picture.SizeToFit();
                Assert.Equal(new Rectangle(100, 100, 10, 10), picture.ObjectBounds);
            }
        }

        [Fact]
        public void BalloonTailReachesItsCorner()
        {
            using (TestChart chart = new TestChart())
            {
                AnnotationBalloon balloon = new AnnotationBalloon { Color = Color.Red, TailCorner = BalloonTailCorner.BottomRight, ObjectBounds = new Rectangle(100, 100, 80, 60) };
                balloon.Border.Color = Color.Transparent;
                chart.List.Add(balloon);
                using (Bitmap bitmap = chart.Paint())
                {
                    // The box spans 100..180 x 100..160. With the tail at BottomRight, (175,155)
                    // near that corner is filled, but (105,155) near the opposite bottom corner is
                    // not.
                    Assert.Equal(Red, bitmap.GetPixel(120, 120));
                    Assert.Equal(Red, bitmap.GetPixel(175, 155));
                    Assert.NotEqual(Red, bitmap.GetPixel(105, 155));
                }
                // Moving the tail to TopLeft fills (105,105) and leaves (175,105) unfilled.
                balloon.TailCorner = BalloonTailCorner.TopLeft;
                using (Bitmap bitmap = chart.Paint())
                {
                    Assert.Equal(Red, bitmap.GetPixel(105, 105));
                    Assert.NotEqual(Red, bitmap.GetPixel(175, 105));
                }
            }
        }

        [Fact]
        public void PictureAndBalloonComeBackFromSaveAndLoad()
        {
            AnnotationList list = new AnnotationList();
            AnnotationPicture picture = Picture();
            picture.Mode = AnnImageMode.Tile;
            list.Add(picture);
            list.Add(new AnnotationBalloon { Text = "Note", TailCorner = BalloonTailCorner.TopRight });

            AnnotationList loaded = PersistenceTests.RoundTrip(list);

            AnnotationPicture p = Assert.IsType<AnnotationPicture>(loaded[0]);
            Assert.Equal(AnnImageMode.Tile, p.Mode);
            // After loading, SizeToFit yields 10x10, showing the image data came back along with
            // the mode.
            p.SizeToFit();
            Assert.Equal(new Size(10, 10), p.ObjectBounds.Size);
            AnnotationBalloon b = Assert.IsType<AnnotationBalloon>(loaded[1]);
            Assert.Equal("Note", b.Text);
            Assert.Equal(BalloonTailCorner.TopRight, b.TailCorner);
        }
    }
}
