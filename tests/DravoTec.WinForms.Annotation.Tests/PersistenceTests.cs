/*
 * Checks that an AnnotationList written with PersistBinaryWrite and read back with
 * PersistBinaryRead keeps its objects, their order and their properties. RoundTrip writes to a
 * MemoryStream, rewinds it and loads into a fresh list, optionally with a read style. The second
 * test reads with NullableTags and expects the move and modify permissions to come back as true.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using DravoTec.WinForms.Annotation;
using SoftwareFX.WinForms.Internal;
using Xunit;

namespace DravoTec.WinForms.Annotation.Tests
{
    public class PersistenceTests
    {
        // Saves the list with its own Save and reads it back into a new one with Load.
        internal static AnnotationList RoundTrip(AnnotationList list, PersistStyles readStyle = PersistStyles.None)
        {
            // Writer and reader share one stream. Both call Start with the same name before Save
            // and Load, and the position is reset between them so Load reads from the beginning.
            MemoryStream stream = new MemoryStream();
            IPersistWriter writer = new PersistBinaryWrite(stream);
            writer.Start(list, "AnnotationList");
            ((IPersistable)list).Save(writer);
            stream.Position = 0;
            AnnotationList loaded = new AnnotationList();
            // The optional style is applied to the reader only, and the writer uses its defaults.
            IPersistReader reader = new PersistBinaryRead(stream) { Style = readStyle };
            reader.Start(loaded, "AnnotationList");
            ((IPersistable)loaded).Load(reader);
            return loaded;
        }

        [Fact]
        public void ListSavedAndLoadedKeepsEveryProperty()
        {
            AnnotationList list = new AnnotationList();
            AnnotationRectangle rectangle = new AnnotationRectangle { Color = Color.Red, ObjectBounds = new Rectangle(10, 20, 30, 40) };
            rectangle.Border.Color = Color.Blue;
            rectangle.Border.Width = 3;
            rectangle.Border.Style = DashStyle.Dash;
            AnnotationText text = new AnnotationText { Text = "Hello", TextColor = Color.Green, Font = new Font(FontFamily.GenericSansSerif, 12f), ObjectBounds = new Rectangle(5, 6, 70, 20) };
            // Closed is set to false so the loaded value is checked against an explicit setting.
            AnnotationPolygon polygon = new AnnotationPolygon(new[] { new Point(1, 2), new Point(30, 4), new Point(15, 40) }) { Closed = false };
            list.Add(rectangle);
            list.Add(text);
            list.Add(polygon);

            AnnotationList loaded = RoundTrip(list);

            Assert.Equal(3, loaded.Count);
            AnnotationRectangle r = Assert.IsType<AnnotationRectangle>(loaded[0]);
            Assert.Equal(Color.Red, r.Color);
            Assert.Equal(new Rectangle(10, 20, 30, 40), r.ObjectBounds);
            Assert.Equal(Color.Blue, r.Border.Color);
            Assert.Equal(3, r.Border.Width);
            Assert.Equal(DashStyle.Dash, r.Border.Style);
            AnnotationText t = Assert.IsType<AnnotationText>(loaded[1]);
            Assert.Equal("Hello", t.Text);
            Assert.Equal(Color.Green, t.TextColor);
            Assert.Equal(12f, t.Font.Size);
            Assert.Equal(new Rectangle(5, 6, 70, 20), t.ObjectBounds);
            AnnotationPolygon p = Assert.IsType<AnnotationPolygon>(loaded[2]);
            Assert.Equal(new[] { new Point(1, 2), new Point(30, 4), new Point(15, 40) }, p.Vertices);
            Assert.False(p.Closed);
        }

        [Fact]
        public void PermissionsMissingFromTheStreamLoadAsTheirDefaults()
        {
            AnnotationList list = new AnnotationList();
            list.Add(new AnnotationRectangle());
            // Reads the saved rectangle with NullableTags; AllowMove and AllowModify are expected
            // to load as true.
            AnnotationObject loaded = RoundTrip(list, PersistStyles.NullableTags)[0];
            Assert.True(loaded.AllowMove);
            Assert.True(loaded.AllowModify);
        }
    }
}
