/*
 * Draws a text callout whose body takes the upper or lower three quarters of its bounds, with a
 * triangular tail in the remaining quarter reaching out to one corner. TailCorner is the one extra
 * property; it goes through a property manager under index 0, and the persistence and dirty-state
 * overrides run that manager alongside the base class. BodyRect is the shared geometry: TextRect
 * insets it for the text, SizeToFit grows the bounds to leave room for it, and IntPaint builds a
 * seven-point outline around it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using SoftwareFX.WinForms.Internal;

namespace DravoTec.WinForms.Annotation
{
    /// <summary>
    /// Annotation balloon: a text callout with a tail pointing to one corner of its bounds.
    /// </summary>
    public sealed class AnnotationBalloon : AnnotationText, IPropertyManagerContainer
    {
        /// <summary>
        /// Index 0 of this array is TailCorner, the index that the setter, Save, Load and
        /// ResetTailCorner all pass to the manager.
        /// </summary>
        private static readonly string[] propertyNames = new string[] { "TailCorner" };
        private PropertyManager propertyManager = new PropertyManager(propertyNames, new int[0]);
        /// <summary>
        /// Starts at BottomLeft, the same value as the DefaultValue attribute and ResetTailCorner.
        /// </summary>
        private BalloonTailCorner tailCorner = BalloonTailCorner.BottomLeft;

        /// <summary>
        /// Annotation class name
        /// </summary>
        protected override string Class
        {
            get
            {
                return "AnnotationBalloon";
            }
        }

        /// <summary>
        /// Gets or sets the corner the tail points to.
        /// </summary>
        [DefaultValue(BalloonTailCorner.BottomLeft)]
        public BalloonTailCorner TailCorner
        {
            get { return tailCorner; }
            // The field keeps whatever the manager's Set returns for index 0, the slot that Save
            // and Load check with ShouldSerialize.
            set { tailCorner = propertyManager.Set<BalloonTailCorner>(value, 0); }
        }

        private bool TailOnTop
        {
            // The bottom corners give false, so the tail is drawn below the body.
            get { return tailCorner == BalloonTailCorner.TopLeft || tailCorner == BalloonTailCorner.TopRight; }
        }

        // The body leaves a quarter of the height for the tail
        private Rectangle BodyRect(Rectangle bounds)
        {
            // With a height of 100 the tail takes 25: a top tail moves the body down to Y+25, and
            // either way the body is 75 high.
            int tail = bounds.Height / 4;
            if (TailOnTop)
                bounds.Y += tail;
            bounds.Height -= tail;
            return bounds;
        }

        protected override Rectangle TextRect
        {
            get
            {
                // The text is laid out only in the body, not in the tail strip.
                Rectangle r = BodyRect(NormalizedRect);
                // A negative inflate shrinks each side by the border width, so a body of 80×75
                // with a 2-pixel border leaves 76×71 for the text.
                r.Inflate(-BorderLine.Width, -BorderLine.Width);
                return r;
            }
        }

        protected override void SizeToFit(IGraphicsEx gx)
        {
            base.SizeToFit(gx);
            // Adds a third of the fitted height so the body still holds the text after BodyRect
            // takes its quarter: a text height of 60 becomes 80, and 80/4 = 20 leaves a body of
            // 60.
            ObjectRect.Height += ObjectRect.Height / 3;
            CommitBounds(false);
        }

        protected override void IntPaint(IGraphicsEx gx, Brush brush, Pen pen, bool hitTest, Rectangle r)
        {
            Rectangle bounds = NormalizeRect(r);
            Rectangle body = BodyRect(bounds);
            // Both left corners put the tail near the left edge of the body; otherwise it sits
            // near the right edge.
            bool left = tailCorner == BalloonTailCorner.TopLeft || tailCorner == BalloonTailCorner.BottomLeft;
            int y = TailOnTop ? body.Top : body.Bottom;
            // The tail's base runs from an eighth to a quarter of the width in from that edge: for
            // a body at Left 0 and 80 wide, near is 10 and far is 20.
            int near = left ? body.Left + body.Width / 8 : body.Right - body.Width / 8;
            int far = left ? body.Left + body.Width / 4 : body.Right - body.Width / 4;
            // The tip sits on the outer corner of the full bounds, outside the body.
            Point[] tail = { new Point(near, y), new Point(left ? bounds.Left : bounds.Right, TailOnTop ? bounds.Top : bounds.Bottom), new Point(far, y) };
            // The outline runs clockwise, so along the bottom edge (right to left) and on the
            // right side of the top edge the points must come far, tip, near; reversing for those
            // two corners keeps the polygon from crossing itself.
            if (left != TailOnTop)
                Array.Reverse(tail);

            // clockwise from the top-left corner of the body, the tail on its edge
            Point[] outline = new Point[7];
            Point[] corners = { new Point(body.Left, body.Top), new Point(body.Right, body.Top), new Point(body.Right, body.Bottom), new Point(body.Left, body.Bottom) };
            // A top tail goes after the top-left corner (outline TL, tail, TR, BR, BL); a bottom
            // tail goes after the bottom-right corner (TL, TR, BR, tail, BL).
            int at = TailOnTop ? 1 : 3;
            Array.Copy(corners, 0, outline, 0, at);
            Array.Copy(tail, 0, outline, at, 3);
            Array.Copy(corners, at, outline, at + 3, 4 - at);

            // PaintedBounds records the full bounds, tail included, not just the body.
            PaintedBounds = bounds;
            gx.PaintPolygon(brush, pen, outline);
            DrawContent(gx);
        }

        [CLSCompliant(false)]
        protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            // Saves this class's manager at the given level and index, then the base classes at
            // level+1, index 0.
            propertyManager.SaveState(savedPropertyManagers, level, index);
            base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
            // The flags are ORed in after the base call, because the base assigns the out
            // parameters.
            isAnyPropertySet |= propertyManager.IsAnySet;
            isAnyPropertyDirty |= propertyManager.IsAnyDirty;
        }

        [CLSCompliant(false)]
        protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
        {
            // Restores in the same level order that ResolveNestedProperties saved, so each manager
            // reads back its own state.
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
            // TailCorner is written only when the manager reports that index 0 should be
            // serialized.
            if (propertyManager.ShouldSerialize(writer, 0))
                writer.WriteEnum("TailCorner", (ulong)tailCorner, typeof(BalloonTailCorner));
        }

        [CLSCompliant(false)]
        protected override void Load(IPersistReader reader)
        {
            base.Load(reader);
            propertyManager.Load(reader);
            bool found = false;
            if (propertyManager.ShouldSerialize(reader, 0))
            {
                BalloonTailCorner corner = (BalloonTailCorner)reader.ReadEnum("TailCorner", typeof(BalloonTailCorner), out found);
                if (found)
                    tailCorner = propertyManager.Set<BalloonTailCorner>(corner, 0);
            }
            // When the reader's style lacks the Node flag and no TailCorner was read, the value
            // returns to BottomLeft; with Node set, the current value is kept.
            if ((reader.Style & PersistStyles.Node) == 0 && !found)
                ResetTailCorner();
        }

        /// <summary>
        /// Resets TailCorner to its default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetTailCorner()
        {
            // Reset is given index 0 and the default, and its result becomes the field.
            tailCorner = propertyManager.Reset<BalloonTailCorner>(0, BalloonTailCorner.BottomLeft);
        }
    }
}
