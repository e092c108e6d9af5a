/*
 * Shows an image inside the bounds of an annotation, either stretched, tiled or drawn at its own
 * size and clipped. The picture is held twice: as the raw bytes that are saved and loaded, and as
 * the Image decoded from them, and SetImageData keeps the two in step and disposes the old Image.
 * Picture and Mode go through a property manager under indexes 0 and 1, and the persistence and
 * dirty-state overrides run that manager alongside the base class, as in the other annotation
 * types.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using SoftwareFX.WinForms.Internal;

namespace DravoTec.WinForms.Annotation
{
    /// <summary>
    /// Annotation picture
    /// </summary>
    public sealed class AnnotationPicture : AnnotationObject, IPropertyManagerContainer
    {
        private static class PropertyIndex
        {
            public const int PictureIndex = 0;
            public const int ModeIndex = 1;
        }
        private static readonly string[] propertyNames = new string[] { "Picture", "Mode" };
        private PropertyManager propertyManager = new PropertyManager(propertyNames, new int[1]);
        /// <summary>
        /// The raw bytes that Save writes; `image` is always decoded from these, or null when they
        /// are null.
        /// </summary>
        private byte[] imageData;
        private Image image;
        private AnnImageMode mode;

        /// <summary>
        /// Annotation class name
        /// </summary>
        protected override string Class
        {
            get
            {
                return "AnnotationPicture";
            }
        }

        /// <summary>
        /// Gets or sets how the picture fills the bounds of the annotation object.
        /// </summary>
        [DefaultValue(AnnImageMode.Original)]
        public AnnImageMode Mode
        {
            get { return mode; }
            set { mode = propertyManager.Set<AnnImageMode>(value, PropertyIndex.ModeIndex); }
        }

        /// <summary>
        /// Loads the picture from a stream; the image is kept in memory.
        /// </summary>
        internal void LoadImage(Stream stream)
        {
            // The whole stream is copied into memory, so the caller's stream is not needed after
            // this returns.
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            // The bytes pass through the manager under PictureIndex before they are decoded.
            SetImageData(propertyManager.Set<byte[]>(data.ToArray(), PropertyIndex.PictureIndex));
        }

        private void SetImageData(byte[] data)
        {
            // The previous Image is released before it is replaced, including when the new data is
            // null.
            if (image != null)
                image.Dispose();
            imageData = data;
            // The MemoryStream is left open because GDI+ may read from it for the lifetime of the
            // Image.
            image = data == null ? null : Image.FromStream(new MemoryStream(data));
        }

        /// <summary>
        /// Resizes the bounds to the size of the picture.
        /// </summary>
        public void SizeToFit()
        {
            // With no picture the bounds stay as they are; otherwise the top-left is kept and the
            // size becomes the image's pixel size.
            if (image != null)
                ObjectBounds = new Rectangle(ObjectRect.Location, image.Size);
        }

        /// <summary>
        /// Paints the picture in the bounds by Mode; the hit test takes the whole area.
        /// </summary>
        protected override void IntPaint(IGraphicsEx gx, Brush brush, Pen pen, bool hitTest, Rectangle r)
        {
            Rectangle bounds = NormalizeRect(r);
            // Hit testing fills the whole rectangle in black, so any point inside it counts as a
            // hit, and an object with no picture is drawn as a plain filled rectangle.
            if (hitTest || image == null)
            {
                gx.PaintRectangle(hitTest ? Brushes.Black : brush, pen, bounds);
                return;
            }
            // The background is filled without an outline, and the outline is drawn last so the
            // image does not cover it.
            gx.PaintRectangle(brush, null, bounds);
            switch (mode)
            {
                case AnnImageMode.Stretch:
                    gx.Graphics.DrawImage(image, bounds);
                    break;
                case AnnImageMode.Tile:
                    using (TextureBrush tile = new TextureBrush(image, WrapMode.Tile))
                    {
                        // Moving the brush origin to the corner of the bounds makes the first tile
                        // start there rather than at the surface origin.
                        tile.TranslateTransform(bounds.X, bounds.Y);
                        gx.Graphics.FillRectangle(tile, bounds);
                    }
                    break;
                default:
                    // Original mode, and any other value, draws unscaled from the image's top-left
                    // and clips to the bounds: bounds of 100×50 and an image of 80×120 give an
                    // 80×50 part.
                    Rectangle part = new Rectangle(0, 0, Math.Min(bounds.Width, image.Width), Math.Min(bounds.Height, image.Height));
                    gx.Graphics.DrawImage(image, new Rectangle(bounds.Location, part.Size), part, GraphicsUnit.Pixel);
                    break;
            }
            gx.PaintRectangle(null, pen, bounds);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the decoded Image and clears the bytes before the base class is disposed.
            SetImageData(null);
            base.Dispose(disposing);
        }

        [CLSCompliant(false)]
        protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            // Saves this class's manager at the given level and index, then the base classes at
            // level+1, index 0; the flags are ORed in after the base assigns them.
            propertyManager.SaveState(savedPropertyManagers, level, index);
            base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
            isAnyPropertySet |= propertyManager.IsAnySet;
            isAnyPropertyDirty |= propertyManager.IsAnyDirty;
        }

        [CLSCompliant(false)]
        protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
        {
            propertyManager.RestoreFromState(savedPropertyManagers, level, index);
            base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
        }

        protected override void ResetDirty()
        {
            base.ResetDirty();
            propertyManager.ResetDirty();
        }

        protected override void MakeSetDirty()
        {
            base.MakeSetDirty();
            propertyManager.MakeSetDirty();
        }

        [CLSCompliant(false)]
        protected override void Save(IPersistWriter writer)
        {
            base.Save(writer);
            propertyManager.Save(writer);
            // The picture bytes are written on every save, with no ShouldSerialize check, unlike
            // Mode.
            writer.WriteArray("Picture", imageData, typeof(byte[]), null);
            if (propertyManager.ShouldSerialize(writer, PropertyIndex.ModeIndex))
                writer.WriteEnum("Mode", (ulong)mode, typeof(AnnImageMode));
        }

        [CLSCompliant(false)]
        protected override void Load(IPersistReader reader)
        {
            base.Load(reader);
            propertyManager.Load(reader);
            // A reader whose style lacks the Node flag is a full load, where any value not found
            // falls back to empty or to the default.
            bool resetMissing = (reader.Style & PersistStyles.Node) == 0;
            bool found = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.PictureIndex))
            {
                byte[] data = (byte[])reader.ReadArray("Picture", null, typeof(byte[]), null, out found);
                if (found)
                    SetImageData(propertyManager.Set<byte[]>(data, PropertyIndex.PictureIndex));
            }
            // In a full load, a missing picture clears the current image rather than keeping it.
            if (resetMissing && !found)
                SetImageData(null);
            // Cleared so that a picture read above cannot hide a missing Mode.
            found = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.ModeIndex))
            {
                AnnImageMode modeValue = (AnnImageMode)reader.ReadEnum("Mode", typeof(AnnImageMode), out found);
                if (found)
                    mode = propertyManager.Set<AnnImageMode>(modeValue, PropertyIndex.ModeIndex);
            }
            if (resetMissing && !found)
                ResetMode();
        }

        /// <summary>
        /// Resets Mode to its default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetMode()
        {
            // Reset is given ModeIndex and Original, and its result becomes the field.
            mode = propertyManager.Reset<AnnImageMode>(PropertyIndex.ModeIndex, AnnImageMode.Original);
        }
    }
}
