/*
 * Defines an abstract base for chart annotation shapes. It keeps their pixel bounds in a working
 * rectangle (ObjectRect), a committed one (StoredRect), a normalized copy (NormalizedRect) and a
 * saved copy for size changes (PendingRect). Optionally it ties those bounds to chart values held
 * in attachInfo, which the owning container converts through SolveAttach. Moves and resizes start
 * from StoredRect and write ObjectRect; CommitBounds then copies ObjectRect into StoredRect and
 * NormalizedRect, re-solving the attached values first when asked. Painting and pixel hit testing
 * both go through the subclass's IntPaint, the latter by drawing into a one-pixel bitmap. A
 * PropertyManager indexed by PropertyIndex records which properties were set, steers Save and
 * Load, and saves or restores nested state together with the border line and attachment settings.
 */
namespace DravoTec.WinForms.Annotation {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Globalization;
    using System.IO;
    using System.Windows.Forms;
    using SoftwareFX.WinForms;
    using SoftwareFX.WinForms.Internal;
    using DravoTec.WinForms.Internal;
    using PropertyManager = SoftwareFX.WinForms.Internal.PropertyManager;

    /// <summary>
    /// Describes an annotation object.
    /// </summary>
    public abstract class AnnotationObject : MarshalByRefObject, IPersistable, IDisposable, IHitTestElement, IHotSpot, ICommandContext, IPropertyManagerContainer {
        /// <summary>
        /// Half the side of each square selection handle: handles are 2 * HandleOffset = 6 pixels
        /// wide and centred on the corners and edge midpoints of the rectangle.
        /// </summary>
        protected const int HandleOffset = 3;

        /// <summary>
        /// Marker meaning no hatch; it is the default Pattern, and CreateFillBrush falls back to a
        /// solid brush while the pattern equals it.
        /// </summary>
        private const HatchStyle NoPattern = (HatchStyle)(-1);
        /// <summary>
        /// Element color handed to the border Line created in the parameterless constructor.
        /// </summary>
        private const ElementColor DefaultBorderElementColor = (ElementColor)3;
        /// <summary>
        /// Direction argument for Container.SolveAttach: SolveAttachment passes this to turn pixel
        /// x and y into values stored in attachInfo.Values.
        /// </summary>
        private const AttachOperation PixelsToValues = (AttachOperation)0;
        /// <summary>
        /// Opposite direction: ComputeAttachedBounds passes this to turn the stored values back
        /// into pixel positions written to its x and y arguments.
        /// </summary>
        private const AttachOperation ValuesToPixels = (AttachOperation)1;
        /// <summary>
        /// Reported through IHitTestElement.HitType for every annotation.
        /// </summary>
        private const HitType AnnotationHitType = (HitType)14;

        /// <summary>
        /// ObjectRect is the working rectangle and may have negative width or height after a flip,
        /// rotation or drag; StoredRect is the last committed copy; NormalizedRect is StoredRect
        /// with non-negative size; PendingRect is the ObjectRect captured by ResizeProportionally
        /// and restored by ApplyPendingRect.
        /// </summary>
        internal Rectangle ObjectRect, NormalizedRect, StoredRect, PendingRect;
        /// <summary>
        /// selected widens Bounds and enables handle hit testing; VisibleFlag gates painting, drag
        /// feedback and both hit tests.
        /// </summary>
        internal bool selected, VisibleFlag;
        /// <summary>
        /// Set by SetOwner; PaintObject and the click handler use it without a null check, so they
        /// expect an owner.
        /// </summary>
        internal Annotations OwnerAnnotations;
        /// <summary>
        /// Taken from the owner in SetOwner and null without one; InvalidateWindow and CommitBounds
        /// test it for null before use.
        /// </summary>
        internal IContainerX Container;
        private object tag;
        /// <summary>
        /// Created on first read of Link and re-initialized whenever SetOwner changes the
        /// container.
        /// </summary>
        internal Link LinkObject;
        /// <summary>
        /// Holds the AllowMove and AllowModify bits; both are set by the constructor.
        /// </summary>
        internal MenuState Flags;
        internal Color color;
        internal Line BorderLine;
        private HatchStyle pattern;
        private bool paintBefore, plotAreaOnly;
        private AnchorStyles anchor;
        /// <summary>
        /// Null means detached, which is what IsAttached tests; when attached, Values holds two
        /// numbers for point mode and four for elastic mode.
        /// </summary>
        private AnnotationSettings attachInfo;
        /// <summary>
        /// When non-null, PaintObject reports this as the graphics current object instead of the
        /// annotation itself.
        /// </summary>
        private IHitTestElement externalUIObject;
        /// <summary>
        /// Refreshed from the owner on each PaintObject call and used as the tail of the menu
        /// definition and hot spot ID, so it is null until the first paint.
        /// </summary>
        private string objectId;
        /// <summary>
        /// Property names filled by the static constructor; their order must match the
        /// PropertyIndex constants.
        /// </summary>
        private static readonly string[] propertyNames;
        /// <summary>
        /// Backing field written in the constructor, saved and loaded, but not routed through the
        /// property manager.
        /// </summary>
        private bool needsMove;

        /// <summary>Paints the annotation object.</summary>
        protected abstract void IntPaint(IGraphicsEx gx, Brush brush, Pen pen, bool hitTest, Rectangle r);

        /// <summary>Gets the class name of the annotation object.</summary>
        protected abstract string Class {
            get;
        }

        /// <summary>
        /// The seven indices listed are exactly the properties that Save writes without a
        /// ShouldSerialize check.
        /// </summary>
        private PropertyManager propertyManager = new PropertyManager(propertyNames, new int[] {
            PropertyIndex.TagIndex,
            PropertyIndex.ObjectBoundsIndex,
            PropertyIndex.BorderIndex,
            PropertyIndex.ExternalUIObjectIndex,
            PropertyIndex.RectangleIndex,
            PropertyIndex.NeedsMoveIndex,
            PropertyIndex.AttachInfoIndex
        });

        // Constructors:
        /// <summary>Constructs an AnnotationObject</summary>
        protected AnnotationObject() {
            // The constructor writes fields directly instead of through the property setters, so
            // none of these defaults is recorded in the property manager.
            selected = false;
            // New annotations can be both dragged and resized.
            Flags = MenuState.AllowMove | MenuState.AllowModify;
            // Transparent fill makes HitTestPixels treat the shape as outline-only until a color
            // is set.
            color = Color.Transparent;
            BorderLine = new Line(DefaultBorderElementColor);
            BorderLine.Color = Color.Black;
            VisibleFlag = true;
            pattern = NoPattern;
            // NeedsMove only stores the flag; nothing else happens when it is set.
            NeedsMove = true;
            // Top-left anchoring is also the value ResetAnchor restores.
            anchor = AnchorStyles.Top | AnchorStyles.Left;
        }
        /// <summary>Constructs an AnnotationObject with the specified Rectangle.</summary>
        /// <param name="rc">The bounds of the annotation object in pixel coordinates.</param>
        protected AnnotationObject(Rectangle rc)
            : this() {
            // The bounds go into the working rectangle first; the commit that follows copies them
            // into StoredRect and NormalizedRect.
            ObjectRect = rc;
            // No attachment exists yet at this point, so the commit only stores the rectangle
            // without calling the container.
            CommitAttachedBounds();
        }

        // Base properties:
        /// <summary>
        /// Gets or sets the frame around the annotation object.
        /// </summary>
        public virtual Line Border {
            get { return this.BorderLine; }
            // The setter stores whatever Set returns, which keeps the field and the property
            // manager in step.
            set { this.BorderLine = propertyManager.Set<Line>(value, PropertyIndex.BorderIndex); }
        }

        /// <summary>
        /// Gets or sets the color of the annotation object.
        /// </summary>
        public virtual Color Color {
            get { return this.color; }
            set { this.color = propertyManager.Set<Color>(value, PropertyIndex.ColorIndex); }
        }

        /// <summary>
        /// Gets or sets the left position, in pixels, of the annotation object.
        /// </summary>
        public int Left {
            // Position getters read the normalized bounds, so they report the visual top-left
            // corner even when ObjectRect is mirrored.
            get { return NormalizedRect.Left; }
            set {
                // The change is measured against NormalizedRect but applied to StoredRect, with
                // reAttach false so attached values stay as they are; for example Left 10 set to
                // 25 shifts StoredRect right by 15.
                this.MoveByCommit(value - NormalizedRect.Left, 0, true, false);
            }
        }

        /// <summary>
        /// Gets or sets the top position, in pixels, of the annotation object.
        /// </summary>
        public int Top {
            get { return NormalizedRect.Top; }
            set {
                // Same pattern as Left, moving only vertically.
                this.MoveByCommit(0, value - NormalizedRect.Top, true, false);
            }
        }

        /// <summary>
        /// Gets or sets the width, in pixels, of the annotation object.
        /// </summary>
        public int Width {
            get { return NormalizedRect.Width; }
            set {
                // Resizes as if the right-hand handle were dragged, so Left stays put; a width of
                // 50 set to 80 adds 30 to StoredRect.Width.
                this.ResizeBy(value - NormalizedRect.Width, 0, true, HitFlag.SizeRight, false);
            }
        }

        /// <summary>
        /// Gets or sets the height, in pixels, of the annotation object.
        /// </summary>
        public int Height {
            get { return NormalizedRect.Height; }
            set {
                // Resizes as if the bottom handle were dragged, keeping Top fixed.
                this.ResizeBy(0, value - NormalizedRect.Height, true, HitFlag.SizeDown, false);
            }
        }

        /// <summary>
        /// Gets or sets a user-defined object.
        /// </summary>
        public object Tag {
            get { return this.tag; }
            // The user object is saved and loaded with WriteObject and ReadObject.
            set { this.tag = propertyManager.Set<object>(value, PropertyIndex.TagIndex); }
        }

        /// <summary>
        /// Allow the annotation to be moved by user dragging.
        /// </summary>
        public bool AllowMove {
            // Both bits must match, so the check is a plain test of the AllowMove flag.
            get { return (Flags & MenuState.AllowMove) == MenuState.AllowMove; }
            set {
                // Flags changes here without a property manager call, so the AllowMove set state
                // only changes in Load or ResetAllowMove.
                Flags = LineClipper.SetOrClearFlags(Flags, MenuState.AllowMove, value);
            }
        }

        /// <summary>
        /// Allow the annotation to be edited by user dragging.
        /// </summary>
        public bool AllowModify {
            get { return (Flags & MenuState.AllowModify) == MenuState.AllowModify; }
            set {
                // Same as AllowMove, for the resize permission bit.
                Flags = LineClipper.SetOrClearFlags(Flags, MenuState.AllowModify, value);
            }
        }

        /// <summary>
        /// Gets or sets the hatch style of the annotation object.
        /// </summary>
        [DefaultValue(NoPattern)]
        public virtual HatchStyle Pattern {
            get { return this.pattern; }
            // Any HatchStyle other than NoPattern makes CreateFillBrush build a HatchBrush from
            // the border color and the fill color.
            set { this.pattern = propertyManager.Set<HatchStyle>(value, PropertyIndex.PatternIndex); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the annotation object should be visible.
        /// </summary>
        [DefaultValue(true)]
        public virtual bool Visible {
            get { return this.VisibleFlag; }
            // Hidden annotations are neither painted nor hit tested.
            set { this.VisibleFlag = propertyManager.Set<bool>(value, PropertyIndex.VisibleIndex); }
        }

        /// <summary>
        /// Rotates the annotation object by a specified direction.
        /// </summary>
        /// <param name="clockWise">true: rotate the annotation object 90 degrees clockwise; 
        /// false: rotate the annotation object 90 degrees counter-clockwise.</param>
        public void Rotate(bool clockWise) {
            // The point (0, 0) counts as empty in RotateAroundPoint, so the rotation turns about
            // the rectangle's own centre.
            this.RotateAroundPoint(clockWise, new Point(0, 0));
        }

        /// <summary>
        /// Flips the annotation object horizontally or vertically.
        /// </summary>
        /// <param name="horizontal">true: flip the annotation object horizontally; false: flip the annotation object vertically.</param>
        public void Flip(bool horizontal) {
            // Position -1 tells FlipInPlane to swap opposite edges in place instead of mirroring
            // about a coordinate.
            this.FlipInPlane(horizontal, -1);
        }

        /// <summary>
        /// Gets an instance of <see cref="SoftwareFX.WinForms.Link"/> that may provide hyperlink functionalities to the annotation object.
        /// </summary>
        public virtual Link Link {
            get {
                // The link is built on first use and bound to the container when it implements
                // ILinkHost; otherwise Init gets null.
                if (LinkObject == null) {
                    LinkObject = new Link();
                    LinkObject.Init(this, Container as ILinkHost);
                }
                return this.LinkObject;
            }
        }

        /// <summary>
        /// Gets or sets if the annotation object should be absolutely positioned relatively to the window or relatively to the plot area.
        /// </summary>
        public bool PlotAreaOnly {
            get { return plotAreaOnly; }
            // PlotAreaOnly is only stored and serialized by this class.
            set { this.plotAreaOnly = propertyManager.Set<bool>(value, PropertyIndex.PlotAreaOnlyIndex); }
        }

        /// <summary>
        /// Gets or sets the anchoring behavior for the annotation.
        /// </summary>
        public AnchorStyles Anchor {
            get { return this.anchor; }
            set { 
                // The new anchor is recorded before detaching.
                this.anchor = propertyManager.Set<AnchorStyles>(value, PropertyIndex.AnchorIndex);
                // Changing the anchor drops any value attachment, and Detach recommits the current
                // pixel bounds.
                Detach();
            }
        }

        /// <summary>
        /// Gets or sets the element that is reported as the current object while the annotation is painted.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual IHitTestElement ExternalUIObject {
            get { return this.externalUIObject; }
            set { 
                // Only the field and the property manager change; the value takes effect on the
                // next PaintObject.
                this.externalUIObject = propertyManager.Set<IHitTestElement>(value, PropertyIndex.ExternalUIObjectIndex);
            }
        }

        /// <summary>
        /// Detaches the annotation object, won't allow annotation object to be anchored.
        /// </summary>
        public void Detach() {
            // Clearing the settings makes IsAttached false, and the recompute then commits bounds
            // without converting anything.
            this.attachInfo = null;
            // With attachInfo null the recompute just stores ObjectRect into StoredRect and
            // NormalizedRect.
            RecomputeAttachment();
        }

        /// <summary>
        /// Attaches the annotation to the object position in the X-Y plane.
        /// </summary>
        public void Attach(StringAlignment horizontalAlignment, double dx, StringAlignment verticalAlignment, double dy, AxisX axisX, AxisY axisY) {
            // An existing settings object is reused, so earlier settings that this overload does
            // not touch are kept.
            if (attachInfo == null) attachInfo = new AnnotationSettings();
            attachInfo.Attachment = AttachMode.Point;
            attachInfo.HorizontalAlignment = horizontalAlignment;
            attachInfo.VerticalAlignment = verticalAlignment;
            attachInfo.XAxis = axisX;
            attachInfo.YAxis = axisY;
            // A fresh two-element array is supplied, so RecomputeAttachment does not re-solve and
            // the given values are taken as they are.
            attachInfo.Values = new double[] { dx, dy };
            // This commits the current pixel bounds unchanged; the annotation only moves to the
            // attached point when Refresh or ResizeProportionally runs ComputeAttachedBounds.
            RecomputeAttachment();
        }

        /// <summary>
        /// Attaches the annotation to the object position in the X-Y plane.
        /// </summary>
        public void Attach(StringAlignment horizontalAlignment, double dx, StringAlignment verticalAlignment, double dy) {
            // Null axes are passed through to the container's SolveAttach calls.
            Attach(horizontalAlignment, dx, verticalAlignment, dy, null, null);
        }

        /// <summary>
        /// Attaches the annotation to the object position in the X-Y plane.
        /// </summary>
        public void Attach(DataUnit dx, DataUnit dy, AxisX axisX, AxisY axisY) {
            // DataUnit values are converted to doubles and the annotation is centred on the point.
            Attach(StringAlignment.Center, (double)dx, StringAlignment.Center, (double)dy, axisX, axisY);
        }

        /// <summary>
        /// Attaches the annotation to the object position in the X-Y plane.
        /// </summary>
        public void Attach(DataUnit dx, DataUnit dy) {
            // Centred point attachment with null axes.
            Attach(StringAlignment.Center, (double)dx, StringAlignment.Center, (double)dy, null, null);
        }

        /// <summary>
        /// Attaches the annotation to the rectangle in the X-Y plane.
        /// </summary>
        public void Attach(DataUnit dxLeft, DataUnit dyTop, DataUnit dxRight, DataUnit dyBottom, AxisX axisX, AxisY axisY) {
            // Elastic mode pins all four edges to chart values; the alignments from any earlier
            // point attachment stay in the settings but are not read in this mode.
            if (attachInfo == null) attachInfo = new AnnotationSettings();
            attachInfo.Attachment = AttachMode.Elastic;
            attachInfo.XAxis = axisX;
            attachInfo.YAxis = axisY;
            // Values are ordered left, top, right, bottom, which is the order SolveAttachment and
            // ComputeAttachedBounds use for the top-left and bottom-right corners.
            attachInfo.Values = new double[] { (double)dxLeft, (double)dyTop, (double)dxRight, (double)dyBottom };
            RecomputeAttachment();
        }

        /// <summary>
        /// Attaches the annotation to the rectangle in the X-Y plane.
        /// </summary>
        public void Attach(double dxLeft, double dyTop, double dxRight, double dyBottom) {
            // Doubles are wrapped as DataUnit values and passed on with null axes.
            Attach((DataUnit)dxLeft, (DataUnit)dyTop, (DataUnit)dxRight, (DataUnit)dyBottom, null, null);
        }

        /// <summary>
        /// Calculates the new position that the annotation should occupy within the plot and causes it to be redrawn at its new position.
        /// </summary>
        public void Refresh() {
            // Attached annotations are re-placed from their stored values; unattached ones are
            // only repainted.
            if (IsAttached) {
                // Equal new and old sizes make ResizeProportionally report no change, so it only
                // recomputes the attached position and never scales.
                this.ResizeProportionally(new Point(0, 0), new Point(0, 0));
            }
            // Repaint happens whether or not the annotation is attached.
            InvalidateWindow();
        }

        // Internal members
        internal bool NeedsMove {
            // Saved and loaded unconditionally; nothing in this class reads it otherwise.
            get { return needsMove; }
            set { this.needsMove = value; }
        }

        /// <summary>
        /// Exposes the live settings object, so changes made through it affect the next attachment
        /// conversion.
        /// </summary>
        internal AnnotationSettings AttachInfo {
            get { return this.attachInfo; }
        }

        internal Size Size {
            // Computed from the normalized bounds, so both components are non-negative.
            get { return new Size(NormalizedRect.Right - NormalizedRect.Left, NormalizedRect.Bottom - NormalizedRect.Top); }
        }

        internal Point Position {
            get { return new Point(NormalizedRect.Left, NormalizedRect.Top); }
        }

        /// <summary>
        /// Converts the current pixel ObjectRect into chart values stored in attachInfo.Values;
        /// Values must already have the length its mode needs, and Container must be non-null.
        /// </summary>
        internal void SolveAttachment() {
            int x, y;
            // A detached annotation has nothing to convert.
            if (!IsAttached)
                return;
            x = y = 0;
            switch (attachInfo.Attachment) {
                // Point mode converts one aligned point of the rectangle; with X = 10, Width = 40
                // and Center alignment, x = (10 + 50) / 2 = 30.
                case AttachMode.Point:
                    switch (attachInfo.HorizontalAlignment) {
                        case StringAlignment.Near:
                            x = ObjectRect.X;
                            break;
                        case StringAlignment.Center:
                            x = (ObjectRect.X + ObjectRect.Right) / 2;
                            break;
                        case StringAlignment.Far:
                            x = ObjectRect.Right;
                            break;
                    }
                    switch (attachInfo.VerticalAlignment) {
                        case StringAlignment.Near:
                            y = ObjectRect.Y;
                            break;
                        case StringAlignment.Center:
                            y = (ObjectRect.Y + ObjectRect.Bottom) / 2;
                            break;
                        case StringAlignment.Far:
                            y = ObjectRect.Bottom;
                            break;
                    }
                    // A failed conversion drops the attachment, leaving the annotation positioned
                    // by pixels alone.
                    if (!Container.SolveAttach(PixelsToValues, ref x, ref y, ref attachInfo.Values[0], ref attachInfo.Values[1], attachInfo.XAxis, attachInfo.YAxis)) attachInfo = null;
                    break;
                case AttachMode.Elastic:
                    // Elastic mode converts the top-left corner into Values[0] and Values[1], then
                    // the bottom-right corner into Values[2] and Values[3].
                    x = ObjectRect.Left;
                    y = ObjectRect.Top;
                    // If the first corner fails, the method detaches and returns without
                    // converting the second corner.
                    if (!Container.SolveAttach(PixelsToValues, ref x, ref y, ref attachInfo.Values[0], ref attachInfo.Values[1], attachInfo.XAxis, attachInfo.YAxis)) { attachInfo = null; return; }
                    x = ObjectRect.Right;
                    y = ObjectRect.Bottom;
                    // A failure on the second corner also detaches, even though the first pair of
                    // values was already overwritten.
                    if (!Container.SolveAttach(PixelsToValues, ref x, ref y, ref attachInfo.Values[2], ref attachInfo.Values[3], attachInfo.XAxis, attachInfo.YAxis)) attachInfo = null;
                    break;
            }
        }

        /// <summary>
        /// Reverses SolveAttachment: it turns the stored values into pixels and returns the
        /// rectangle the annotation should occupy, or bounds unchanged when detached or when a
        /// conversion fails.
        /// </summary>
        internal Rectangle ComputeAttachedBounds(Rectangle bounds) {
            if (!IsAttached)
                return bounds;
            // The coordinates start at zero and are overwritten by the ValuesToPixels calls.
            int left = 0;
            int top = 0;
            int right = 0;
            int bottom = 0;
            Rectangle rect = bounds;

            switch (attachInfo.Attachment) {
                case AttachMode.Point:
                    // A failed conversion breaks out with rect still equal to bounds, and the
                    // attachment is kept.
                    if (!Container.SolveAttach(ValuesToPixels, ref left, ref top, ref attachInfo.Values[0], ref attachInfo.Values[1], attachInfo.XAxis, attachInfo.YAxis)) break;
                    // Point mode keeps the size of bounds and only moves it so that the aligned
                    // point lands on the converted pixel.
                    switch (attachInfo.HorizontalAlignment) {
                        case StringAlignment.Near:
                            rect.X = left;
                            break;

                        case StringAlignment.Center:
                            // With left = 100 and width 40, Center gives X = 80 and Far would give
                            // X = 60.
                            rect.X = left - rect.Width / 2;
                            break;

                        case StringAlignment.Far:
                            rect.X = left - rect.Width;
                            break;
                    }
                    switch (attachInfo.VerticalAlignment) {
                        case StringAlignment.Near:
                            rect.Y = top;
                            break;

                        case StringAlignment.Center:
                            // Vertical placement follows the same rule; top = 50 with height 20
                            // and Center gives Y = 40.
                            rect.Y = top - rect.Height / 2;
                            break;

                        case StringAlignment.Far:
                            rect.Y = top - rect.Height;
                            break;
                    }
                    break;
                case AttachMode.Elastic:
                    // Elastic mode converts both corners; a failure on either leaves rect equal to
                    // bounds, because rect is only written after both succeed.
                    if (!Container.SolveAttach(ValuesToPixels, ref left, ref top, ref attachInfo.Values[0], ref attachInfo.Values[1], attachInfo.XAxis, attachInfo.YAxis)) break;
                    if (!Container.SolveAttach(ValuesToPixels, ref right, ref bottom, ref attachInfo.Values[2], ref attachInfo.Values[3], attachInfo.XAxis, attachInfo.YAxis)) break;
                    rect.X = left;
                    rect.Y = top;
                    // Width and height come out negative when the right or bottom value maps left
                    // of or above the first corner; CommitBounds later normalizes a copy.
                    rect.Width = right - left;
                    rect.Height = bottom - top;
                    break;
            }
            return rect;
        }

        /// <summary>
        /// Exchanges two integers; HitTestHandles uses it to swap the corner resize directions.
        /// </summary>
        internal void SwapInts(ref int first, ref int second) {
            int t;
            t = second;
            second = first;
            first = t;
        }

        internal void PaintHandles(IGraphicsEx gx, Rectangle rect) {
            // Draws the standard handles at HandleOffset distance.
            this.PaintHandleSquares(gx, rect, HandleOffset);
        }

        /// <summary>
        /// Paints eight black squares of side 2 * offset, centred on the corners and edge
        /// midpoints, walking clockwise from top-left.
        /// </summary>
        internal void PaintHandleSquares(IGraphicsEx gx, Rectangle rect, int offset) {
            int sw, sh, bw, bh;

            // Half steps are split so that sw + bw equals the width; for width 7, sw = 3 and bw =
            // 4, so the handles sit 3 and 7 pixels from the left edge.
            sw = rect.Width / 2;
            sh = rect.Height / 2;
            bw = sw + rect.Width % 2;
            bh = sh + rect.Height % 2;

            // The rectangle is reused as the first handle square, centred on the top-left corner.
            rect.Y = rect.Top - offset;
            rect.X = rect.Left - offset;
            rect.Width = 2 * offset;
            rect.Height = 2 * offset;
            gx.PaintRectangle(Brushes.Black, null, rect); // left-top
            rect.Offset(sw, 0);
            gx.PaintRectangle(Brushes.Black, null, rect); // center-top
            rect.Offset(bw, 0);
            gx.PaintRectangle(Brushes.Black, null, rect); // right-top
            rect.Offset(0, sh);
            gx.PaintRectangle(Brushes.Black, null, rect); // right-center
            rect.Offset(0, bh);
            gx.PaintRectangle(Brushes.Black, null, rect); // right-bottom
            rect.Offset(-bw, 0);
            gx.PaintRectangle(Brushes.Black, null, rect); // center-bottom
            rect.Offset(-sw, 0);
            gx.PaintRectangle(Brushes.Black, null, rect); // left-bottom
            rect.Offset(0, -bh);
            gx.PaintRectangle(Brushes.Black, null, rect); // left-center
        }

        internal void CommitAttachedBounds() {
            // Commits with re-solving, so attached values follow the new pixel bounds.
            CommitBounds(true);
        }

        /// <summary>
        /// Stores the current bounds, recalculating the attachment values first when requested.
        /// </summary>
        protected virtual void CommitBounds(bool reAttach) {
            // Values are re-solved only when requested, attached and owned; otherwise the existing
            // attached values are kept while the pixels change.
            if (reAttach && IsAttached && Container != null)
                SolveAttachment();
            // Committing fixes the baseline that later MoveByCommit and ResizeBy calls start from.
            StoredRect = ObjectRect;
            // This goes through the BoundsNormalized setter, which routes the rectangle through
            // propertyManager.Set like the public setters.
            this.BoundsNormalized = this.NormalizeRect(ObjectRect);
        }

        /// <summary>
        /// Turns negative widths or heights positive without moving the covered area; X = 50 with
        /// Width = -20 becomes X = 30 with Width = 20.
        /// </summary>
        internal Rectangle NormalizeRect(Rectangle rect) {
            int width, height;
            if (rect.Width < 0) {
                width = rect.Width;
                rect.Width = -width;
                rect.X += width;
            }
            if (rect.Height < 0) {
                height = rect.Height;
                rect.Height = -height;
                rect.Y += height;
            }
            return rect;
        }

        /// <summary>
        /// The caller owns the returned brush and must dispose it, as PaintObject does.
        /// </summary>
        internal Brush CreateFillBrush() {
            if (pattern != NoPattern)
                return new HatchBrush(pattern, BorderLine.Color, color);
            // A transparent fill is painted with Color.Empty, whose alpha is also zero.
            return new SolidBrush(color == Color.Transparent ? Color.Empty : color);
        }

        /// <summary>
        /// The caller owns and disposes the returned pen.
        /// </summary>
        internal Pen CreateOutlinePen() {
            Pen result;
            // A transparent border skips CreatePen and returns a plain transparent pen.
            if (BorderLine.Color == Color.Transparent) {
                return new Pen(Color.Transparent);
            }
            result = BorderLine.CreatePen(Color.Empty);
            // Inset alignment keeps the stroke inside the edge of closed shapes, so wide borders
            // stay within the bounds.
            result.Alignment = PenAlignment.Inset;
            return result;
        }

        /// <summary>
        /// Gets a value indicating whether the annotation object is attached to chart values.
        /// </summary>
        protected internal bool IsAttached {
            // Attached means attachInfo is non-null, whatever its Values hold.
            get { return this.attachInfo != null; }
        }

        /// <summary>
        /// Allocates missing value storage sized for the mode and then commits the bounds.
        /// </summary>
        internal void RecomputeAttachment() {
            bool reAttach = false;
            // Values is only missing when the settings came from SetAttachMode, which sets a mode
            // without values; the Attach overloads always provide an array.
            if (IsAttached && attachInfo.Values == null) {
                // Point mode needs one x/y pair; any other mode gets two pairs for the corners.
                if (attachInfo.Attachment != AttachMode.Point)
                    attachInfo.Values = new double[4];
                else
                    attachInfo.Values = new double[2];
                // Newly allocated values are zero, so they are filled from the current pixels by
                // solving during the commit.
                reAttach = true;
            }
            // When values already exist this commits without solving, so explicitly attached
            // values win over the pixel position.
            CommitBounds(reAttach);
        }

        internal void SetAttachMode(AttachMode mode) {
            // Mode 0 means detached.
            if (mode == 0) {
                Detach();
                return;
            }
            // Unlike Attach, this keeps any existing Values array and only changes the mode.
            if (attachInfo == null) attachInfo = new AnnotationSettings();
            attachInfo.Attachment = mode;
            RecomputeAttachment();
        }

        /// <summary>
        /// Gets or sets the bounds of the annotation object.
        /// </summary>
        public Rectangle ObjectBounds {
            // Returns the working rectangle, which may differ from StoredRect while an uncommitted
            // drag is in progress.
            get { return this.ObjectRect; }
            set {
                this.ObjectRect = value;
                // Setting bounds re-solves the attached values, so an attached annotation stays
                // attached at its new position.
                CommitAttachedBounds();
            }
        }

        /// <summary>
        /// Determines whether the annotation is drawn before or after the data.
        /// </summary>
        public bool PaintBefore {
            get { return this.paintBefore; }
            set {
                // Assigned directly, so the PaintBefore set state only changes through Load or
                // ResetPaintBefore.
                this.paintBefore = value;
            }
        }

        /// <summary>
        /// Returns fields as boxed values; the individual border attributes and Attach return null
        /// instead of a value.
        /// </summary>
        internal virtual object GetAttribute(StdAttr attr, int index) {
            switch (attr) {
                case StdAttr.Color:
                    return color;
                case StdAttr.Border:
                    return BorderLine;
                case StdAttr.BorderColor:
                case StdAttr.BorderWidth:
                case StdAttr.BorderStyle:
                case StdAttr.Attach:
                    return null;
                case StdAttr.Enable:
                    // Enable returns the whole MenuState, carrying both the move and the modify
                    // bit.
                    return Flags;
                case StdAttr.Link:
                    return LinkObject;
                case StdAttr.Visible:
                    return VisibleFlag;
                case StdAttr.Pattern:
                    return pattern;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Each case casts value to the attribute's type, so a value of the wrong type throws
        /// InvalidCastException.
        /// </summary>
        internal virtual void SetAttribute(StdAttr attr, int index, object value) {
            switch (attr) {
                case StdAttr.Color:
                    // Color goes through the public setter so its set state is recorded; the other
                    // cases write fields directly.
                    Color = (Color)value;
                    break;
                case StdAttr.Border:
                    BorderLine = (Line)value;
                    break;
                case StdAttr.BorderColor:
                    // The border attribute cases change the current Line in place rather than
                    // replacing it.
                    BorderLine.Color = (Color)value;
                    break;
                case StdAttr.BorderWidth:
                    BorderLine.Width = (int)value;
                    break;
                case StdAttr.BorderStyle:
                    BorderLine.Style = (DashStyle)value;
                    break;
                // Attach is accepted and ignored.
                case StdAttr.Attach:
                    break;
                case StdAttr.Enable:
                    this.Flags = (MenuState)value;
                    break;
                case StdAttr.Link:
                    LinkObject = (Link)value;
                    break;
                case StdAttr.Visible:
                    this.VisibleFlag = (bool)value;
                    break;
                case StdAttr.Pattern:
                    this.pattern = (HatchStyle)value;
                    break;
            }
        }

        /// <summary>
        /// Tests a pixel point in two steps: a cheap bounds check, then painting the shape into one
        /// pixel to see whether the point is covered.
        /// </summary>
        internal virtual HitFlag HitTestPixels(Point pt) {
            // Bounds is inflated by 4 when selected, so the fast check also passes slightly
            // outside the shape.
            Rectangle bounds = this.Bounds;
            if (!this.VisibleFlag)
                return HitFlag.NoHit;
            if (!bounds.Contains(pt))
                return HitFlag.NoHit;

            // A white 1 x 1 bitmap shifted by -pt makes the test point map to pixel (0, 0).
            Bitmap bmp = new Bitmap(1, 1);
            bmp.SetPixel(0, 0, Color.White);
            Graphics graphics = Graphics.FromImage(bmp);
            graphics.TranslateTransform(-pt.X, -pt.Y);
            IGraphicsEx gx = new GraphicsEx(graphics);

            int penWidth;
            Brush brush;
            // A filled shape is tested with a black brush so its interior counts; an unfilled one
            // uses a transparent brush and a pen at least 5 pixels wide, so only points near the
            // outline hit.
            if (color != Color.Transparent) {
                penWidth = BorderLine.Width;
                brush = new SolidBrush(Color.Black);
            } else {
                penWidth = Math.Max(BorderLine.Width, 5);
                brush = new SolidBrush(Color.Transparent);
            }
            Pen pen = new Pen(Color.Black, penWidth);
            // StoredRect is used, so an uncommitted drag position is not what gets tested.
            IntPaint(gx, brush, pen, true, StoredRect);
            Color pixel = bmp.GetPixel(0, 0);

            // Any channel below 255 counts as covered; alpha is not checked.
            bool hit = pixel.R != 255 || pixel.G != 255 || pixel.B != 255;
            brush.Dispose();
            pen.Dispose();
            bmp.Dispose();
            ((IDisposable)gx).Dispose();
            if (!hit)
                return HitFlag.NoHit;

            // A hit always allows selection; move and modify bits are added only when those
            // permissions are on.
            HitFlag flags = HitFlag.Select;
            if (AllowMove) flags |= HitFlag.Move | (HitFlag)0x1;
            if (AllowModify) flags |= HitFlag.Modify;
            return flags;
        }

        /// <summary>
        /// Finds which selection handle contains pt, in the same clockwise order PaintHandleSquares
        /// draws; the first match wins, which matters when handles overlap on tiny rectangles.
        /// </summary>
        internal virtual HitFlag HitTestHandles(Point pt) {
            if (!this.VisibleFlag)
                return HitFlag.NoHit;
            if (!this.selected)
                return HitFlag.NoHit;
            if (!AllowModify)
                return HitFlag.NoHit;

            Rectangle handle = Rectangle.Empty;
            // Half sizes come from ObjectRect, so they are negative when the rectangle is mirrored
            // and the walk then runs backwards.
            int halfWidth = (ObjectRect.Right - ObjectRect.Left) / 2;
            int halfHeight = (ObjectRect.Bottom - ObjectRect.Top) / 2;
            int diagonal = 4;
            int antiDiagonal = 5;
            // a mirrored rectangle swaps the diagonal resize directions
            if ((halfWidth < 0 && halfHeight > 0) || (halfWidth > 0 && halfHeight < 0))
                SwapInts(ref diagonal, ref antiDiagonal);

            handle.Y = ObjectRect.Top - HandleOffset;
            handle.X = ObjectRect.Left - HandleOffset;
            handle.Width = 2 * HandleOffset;
            handle.Height = 2 * HandleOffset;
            // Corner handles combine a per-corner constant with the diagonal or anti-diagonal
            // value chosen above.
            if (handle.Contains(pt)) return (HitFlag)(0x540 | diagonal); // left-top
            handle.Offset(halfWidth, 0);
            if (handle.Contains(pt)) return (HitFlag)0x143; // center-top
            handle.Offset(halfWidth, 0);
            if (handle.Contains(pt)) return (HitFlag)(0x940 | antiDiagonal); // right-top
            handle.Offset(0, halfHeight);
            if (handle.Contains(pt)) return (HitFlag)0x842; // right-center
            handle.Offset(0, halfHeight);
            if (handle.Contains(pt)) return (HitFlag)(0xA40 | diagonal); // right-bottom
            handle.Offset(-halfWidth, 0);
            if (handle.Contains(pt)) return (HitFlag)0x243; // center-bottom
            handle.Offset(-halfWidth, 0);
            if (handle.Contains(pt)) return (HitFlag)(0x640 | antiDiagonal); // left-bottom
            handle.Offset(0, -halfHeight);
            if (handle.Contains(pt)) return (HitFlag)0x442; // left-center
            // Points outside all eight handles report no hit even when they lie inside the shape;
            // HitTestPixels covers those.
            return HitFlag.NoHit;
        }

        internal virtual Rectangle Bounds {
            get {
                // Inflating by 4 when selected covers the handles, which reach HandleOffset = 3
                // pixels beyond the edges.
                Rectangle result = NormalizedRect;
                if (this.selected)
                    result.Inflate(4, 4);
                return result;
            }
        }

        /// <summary>
        /// Draws the committed shape with fresh brush and pen and restores the graphics current
        /// object afterwards, so nested painting is unaffected.
        /// </summary>
        internal virtual void PaintObject(IGraphicsEx gx) {
            if (!this.VisibleFlag)
                return;
            object previousObject = gx.CurrentObject;
            // The id is refreshed on every paint, which requires an owner.
            objectId = OwnerAnnotations.GetCurrentObjectId();
            // The external element, when set, is what the graphics layer sees as the object being
            // drawn.
            gx.CurrentObject = externalUIObject ?? this;
            Brush brush = CreateFillBrush();
            Pen pen = CreateOutlinePen();
            // StoredRect is painted, not the working rectangle; drag feedback is drawn separately
            // by DrawDragFeedback.
            IntPaint(gx, brush, pen, false, StoredRect);
            brush.Dispose();
            pen.Dispose();
            // The object is released before the previous current object is put back.
            gx.ReleaseObject();
            gx.CurrentObject = previousObject;
        }

        /// <summary>
        /// Outlines the uncommitted ObjectRect during a drag; Container.Window must be a Control or
        /// the cast throws.
        /// </summary>
        internal virtual void DrawDragFeedback(IGraphicsEx gx) {
            if (!this.VisibleFlag)
                return;

            Rectangle sel = NormalizeRect(ObjectRect);
            Control window = (Control)Container.Window;
            Color screenXORColor = window.BackColor;
            Rectangle winRect = new Rectangle(0, 0, window.Bounds.Width, window.Bounds.Height);
            Rectangle clipped = Rectangle.Intersect(sel, winRect);
            // Nothing is drawn when the rectangle lies entirely outside the window.
            if (LineClipper.IsDegenerate(clipped))
                return;

            // On OS major version 6 or later the outline is painted normally and the window is
            // invalidated, instead of using screen XOR lines.
            if (Environment.OSVersion.Version.Major >= 6) {
                gx.PaintRectangle(null, Pens.Black, sel);
                InvalidateWindow();
                return;
            }

            // Reversible lines are drawn in screen coordinates, and drawing the same line twice
            // erases it.
            clipped = window.RectangleToScreen(clipped);
            // Each edge is drawn only when it lies inside the window, so clipped sides are not
            // drawn along the window border.
            if (sel.X >= winRect.X)
                ControlPaint.DrawReversibleLine(new Point(clipped.X, clipped.Top), new Point(clipped.X, clipped.Bottom), screenXORColor);
            if (sel.Right <= winRect.Right)
                ControlPaint.DrawReversibleLine(new Point(clipped.Right, clipped.Top), new Point(clipped.Right, clipped.Bottom), screenXORColor);
            if (sel.Y >= winRect.Y)
                ControlPaint.DrawReversibleLine(new Point(clipped.Left, clipped.Y), new Point(clipped.Right, clipped.Y), screenXORColor);
            if (sel.Bottom <= winRect.Bottom)
                ControlPaint.DrawReversibleLine(new Point(clipped.Left, clipped.Bottom), new Point(clipped.Right, clipped.Bottom), screenXORColor);
        }

        internal virtual void PaintSelection(IGraphicsEx gx) {
            // Handles follow the committed normalized bounds, not the rectangle being dragged.
            this.PaintHandles(gx, NormalizedRect);
        }

        /// <summary>
        /// Empty hook that subclasses may override.
        /// </summary>
        internal virtual void ApplySelectedState(bool isSelected) {
        }

        internal virtual bool IsSelected() {
            return this.selected;
        }

        /// <summary>
        /// A no-op when the state is unchanged; otherwise the window is invalidated once while
        /// still selected, to clear the old handles, and again after selecting, to draw them.
        /// </summary>
        internal virtual void SetSelected(bool value) {
            if (value == this.selected)
                return;
            if (this.selected)
                InvalidateWindow();
            this.selected = value;
            if (value)
                InvalidateWindow();
        }

        internal virtual bool IsGroup() {
            return false;
        }

        internal void MoveBy(int dx, int dy, bool commit) {
            // Drag moves re-solve attached values when they commit.
            this.MoveByCommit(dx, dy, commit, true);
        }

        /// <summary>
        /// Always starts from StoredRect, so uncommitted calls within one drag take the total
        /// offset: from X = 10, calls with 5 and then 8 give X = 18, not 23.
        /// </summary>
        internal virtual void MoveByCommit(int dx, int dy, bool commit, bool reAttach) {
            ObjectRect = StoredRect;
            ObjectRect.Offset(dx, dy);
            if (commit)
                CommitBounds(reAttach);
        }

        internal void ResizeByHandle(int dx, int dy, bool commit, HitFlag handle) {
            this.ResizeBy(dx, dy, commit, handle, true);
        }

        /// <summary>
        /// Starts from StoredRect like MoveByCommit, applying dx and dy only to the edges named in
        /// handle, so each call carries the total drag distance.
        /// </summary>
        internal virtual void ResizeBy(int dx, int dy, bool commit, HitFlag handle, bool reAttach) {
            ObjectRect = StoredRect;
            // Moving the top edge shifts Y and shrinks the height, keeping the bottom fixed; Y =
            // 20, Height = 50 with dy = -10 becomes Y = 10, Height = 60.
            if ((handle & HitFlag.SizeUp) == HitFlag.SizeUp) {
                ObjectRect.Y += dy;
                ObjectRect.Height -= dy;
            }
            if ((handle & HitFlag.SizeDown) == HitFlag.SizeDown) {
                ObjectRect.Height += dy;
            }
            if ((handle & HitFlag.SizeLeft) == HitFlag.SizeLeft) {
                // Dragging past the opposite edge leaves a negative width or height, which
                // NormalizeRect handles on commit.
                ObjectRect.X += dx;
                ObjectRect.Width -= dx;
            }
            if ((handle & HitFlag.SizeRight) == HitFlag.SizeRight) {
                ObjectRect.Width += dx;
            }
            if (commit)
                CommitBounds(reAttach);
        }

        /// <summary>
        /// position -1 swaps opposite edges, keeping the same area mirrored; any other value
        /// mirrors the coordinates about that position.
        /// </summary>
        internal virtual void FlipInPlane(bool horizontal, int position) {
            Rectangle rectangle = this.ObjectRect;
            if (horizontal) {
                // With horizontal true the Y coordinates change; about position 100, Top 10 and
                // Bottom 30 become Top 70 and Bottom 90.
                if (position != -1)
                    ObjectRect = Rectangle.FromLTRB(rectangle.Left, position - rectangle.Bottom, rectangle.Right, position - rectangle.Top);
                else
                    ObjectRect = Rectangle.FromLTRB(rectangle.Left, rectangle.Bottom, rectangle.Right, rectangle.Top);
            } else {
                if (position != -1)
                    ObjectRect = Rectangle.FromLTRB(position - rectangle.Right, rectangle.Top, position - rectangle.Left, rectangle.Bottom);
                else
                    ObjectRect = Rectangle.FromLTRB(rectangle.Right, rectangle.Top, rectangle.Left, rectangle.Bottom);
            }
            // The flipped bounds are committed with re-solving, so attached values follow them.
            CommitAttachedBounds();
        }

        internal virtual void RotateAroundPoint(bool clockWise, Point center) {
            // A centre of exactly (0, 0) is empty and is replaced by the rectangle's centre,
            // rounded up.
            if (center.IsEmpty) {
                center.X = (ObjectRect.Left + ObjectRect.Right + 1) / 2;
                center.Y = (ObjectRect.Top + ObjectRect.Bottom + 1) / 2;
            }
            ObjectRect.Offset(-center.X, -center.Y);
            // Translates to the origin and turns the corners a quarter turn; L0 T0 R40 B20
            // clockwise becomes X = 30, Width = -20, Y = -10, Height = 40, covering 10..30 by
            // -10..30 around the centre (20, 10).
            this.ObjectRect = clockWise
                ? Rectangle.FromLTRB(-ObjectRect.Top, ObjectRect.Left, -ObjectRect.Bottom, ObjectRect.Right)
                : Rectangle.FromLTRB(ObjectRect.Top, -ObjectRect.Left, ObjectRect.Bottom, -ObjectRect.Right);
            ObjectRect.Offset(center.X, center.Y);
            CommitAttachedBounds();
        }

        /// <summary>
        /// Without commit the new rectangle stays uncommitted, so later moves and resizes still
        /// start from the old StoredRect.
        /// </summary>
        internal virtual void SetBoundsAndRefresh(Rectangle rect, bool commit) {
            ObjectRect = rect;
            if (commit)
                CommitAttachedBounds();
        }

        internal virtual Rectangle Rectangle {
            // Returns the committed rectangle, which may be mirrored with a negative size.
            get { return StoredRect; }
        }

        internal void InvalidateWindow() {
            // Without a container nothing is invalidated; otherwise an empty rectangle is passed
            // to the container.
            if (Container != null)
                Container.Invalidate(Rectangle.Empty);
        }

        /// <summary>
        /// newSize and oldSize carry width and height as X and Y; returns whether they differ,
        /// recomputing attached placement and scaling as needed.
        /// </summary>
        internal virtual bool ResizeProportionally(Point newSize, Point oldSize) {
            bool changed;
            // The current rectangle is saved so ApplyPendingRect can restore it later.
            PendingRect = ObjectRect;
            if (newSize.X != oldSize.X)
                changed = true;
            else
                changed = newSize.Y != oldSize.Y;

            // While an uncommitted change is pending, the rectangle is left alone and only the
            // change flag is reported.
            if (!ObjectRect.Equals(StoredRect))
                return changed;

            // Unattached annotations are scaled only when the size really changed.
            if (!IsAttached) {
                if (changed) {
                    LineClipper.ScaleRectangle(ref ObjectRect, newSize, oldSize);
                    CommitBounds(false);
                }
                return changed;
            }

            // Attached annotations are first re-placed from their stored values, which is the path
            // Refresh relies on.
            ObjectRect = this.ComputeAttachedBounds(ObjectRect);
            // Elastic placement already follows the chart, so only other modes rescale; both
            // oldSize components must be non-zero on this path.
            if (changed && attachInfo.Attachment != AttachMode.Elastic) {
                // Size scales about the centre; width 40 with widths 600 over 400 gives 60, and a
                // centre at 100 gives X = 70.
                int width = ObjectRect.Width * newSize.X / oldSize.X;
                int height = ObjectRect.Height * newSize.Y / oldSize.Y;
                int centerX = (ObjectRect.Right + ObjectRect.Left) / 2;
                int centerY = (ObjectRect.Bottom + ObjectRect.Top) / 2;
                ObjectRect.X = centerX - width / 2;
                ObjectRect.Width = width;
                ObjectRect.Y = centerY - height / 2;
                ObjectRect.Height = height;
            }
            // Committed without solving, so the stored values remain the source of the position.
            CommitBounds(false);
            return changed;
        }

        /// <summary>
        /// Restores the rectangle captured by the last ResizeProportionally and commits it
        /// directly, without solving attachment values.
        /// </summary>
        internal virtual void ApplyPendingRect() {
            ObjectRect = PendingRect;
            StoredRect = ObjectRect;
            BoundsNormalized = this.NormalizeRect(ObjectRect);
        }

        /// <summary>
        /// Keeps Container in step with the owner and rebinds an existing link to the new host.
        /// </summary>
        internal virtual void SetOwner(Annotations owner) {
            OwnerAnnotations = owner;
            if (owner == null)
                Container = null;
            else
                Container = owner.ContainerX;
            if (LinkObject != null)
                LinkObject.Init(this, Container as ILinkHost);
        }

        internal virtual HitFlag HitTestOffset(int x, int y) {
            // Default for subclasses: no offset hit.
            return HitFlag.NoHit;
        }

        internal virtual int HandleCustomCommand(object param1, object param2, AnnObjCustCmd command) {
            // Default for subclasses: -1 for every custom command.
            return -1;
        }

        /// <summary>
        /// Gets or sets the bounds of the annotation object with non-negative width and height.
        /// </summary>
        protected Rectangle BoundsNormalized {
            get { return this.NormalizedRect; }
            // Every commit passes through this setter via CommitBounds.
            set { this.NormalizedRect = propertyManager.Set<Rectangle>(value, PropertyIndex.BoundsNormalizedIndex); }
        }

        /// <summary>
        /// Releases the resources used by the annotation object.
        /// </summary>
        [HiddenAPI]
        public void Dispose() {
            // Forwards to the virtual overload, which subclasses override to release their
            // resources.
            Dispose(true);
        }

        /// <summary>
        /// Override this method to provide your own resource destruction method.
        /// </summary>
        /// <param name="disposing">If true, we are currently disposing; if false, we are invoked from destructor.</param>
        protected virtual void Dispose(bool disposing) {
        }

        HitType IHitTestElement.HitType {
            get {
                return AnnotationHitType;
            }
        }

        object IHitTestElement.Context {
            get {
                // Annotations supply no hit test context.
                return null;
            }
        }

        /// <summary>
        /// Builds the menu definition from objectId, prefixed with the container's id prefix and a
        /// comma when the annotation is owned, using invariant culture.
        /// </summary>
        int ICommandContext.GetCommandMenu(out string menuDefinition) {
            menuDefinition = objectId;
            if (Container != null && OwnerAnnotations != null)
                menuDefinition = string.Format(CultureInfo.InvariantCulture, "{0},{1}", Container.GetExtensionUIIdPrefix(OwnerAnnotations), menuDefinition);
            // Returns -1, which is also the only command id OnCommandEvent acts on.
            return -1;
        }

        /// <summary>
        /// Only command id -1 is handled; it raises the owner's click event and marks the command
        /// handled.
        /// </summary>
        void ICommandContext.OnCommandEvent(object sender, CommandsEventArgs e, ref bool handled) {
            if (e.nID != -1)
                return;
            OwnerAnnotations.OnClick(new AnnotationEventArgs(this));
            handled = true;
        }

        string IHotSpot.ID {
            get {
                // Uses the same prefix and comma format as GetCommandMenu, so the hot spot ID and
                // the menu definition agree.
                string id = objectId;
                if (Container != null && OwnerAnnotations != null)
                    id = string.Format(CultureInfo.InvariantCulture, "{0},{1}", Container.GetExtensionUIIdPrefix(OwnerAnnotations), id);
                return id;
            }
        }

        ILink IHotSpot.Link {
            get { return this.LinkObject; }
        }

        string IHotSpot.Title {
            // The same fixed title is used for every annotation.
            get { return "Annotation"; }
        }

        /// <summary>
        /// Lists the border line and attachment settings as nested containers at their property
        /// indices; attachInfo may be null when detached.
        /// </summary>
        private PropertyManager.ContainerCollection GetChildContainers() {
            PropertyManager.ContainerCollection children = new PropertyManager.ContainerCollection(2);
            children.Add(BorderLine, PropertyIndex.BorderIndex);
            children.Add(attachInfo, PropertyIndex.AttachInfoIndex);

            return children;
        }

        /// <summary>
        /// Serializes the nested collections recursively. Internal use only.
        /// </summary>
        /// <param name="savedPropertyManagers">internal use only.</param>
        /// <param name="level">internal use only.</param>
        /// <param name="index">internal use only.</param>
        /// <param name="reverseOperations">internal use only.</param>
        /// <param name="isAnyPropertySet">internal use only.</param>
        /// <param name="isAnyPropertyDirty">internal use only.</param>
        [CLSCompliant(false)]
        protected virtual void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty) {
            // Saves this object's state at the given level, then the children one level deeper
            // starting at index 0.
            propertyManager.SaveState(savedPropertyManagers, level, index);
            // Both flags start false and may be raised by the children.
            isAnyPropertyDirty = false;
            isAnyPropertySet = false;
            GetChildContainers().ResolveNestedProperties(ref propertyManager, savedPropertyManagers, level + 1, 0, reverseOperations, ref isAnyPropertySet, ref isAnyPropertyDirty);
        }

        void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty) {
            // Explicit interface member forwarding to the overridable method.
            ResolveNestedProperties(savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
        }

        /// <summary>
        /// Restores the nested collections recursively. Internal use only.
        /// </summary>
        /// <param name="savedPropertyManagers">internal use only.</param>
        /// <param name="level">internal use only.</param>
        /// <param name="index">internal use only.</param>
        /// <param name="reverseOperations">internal use only.</param>
        [CLSCompliant(false)]
        protected virtual void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations) {
            // Restores in the same order ResolveNestedProperties saved, own state first, then the
            // children one level deeper, so the two must stay in step.
            propertyManager.RestoreFromState(savedPropertyManagers, level, index);
            GetChildContainers().RestorePropertyManagers(ref propertyManager, savedPropertyManagers, level + 1, 0, reverseOperations);
        }

        void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations) {
            RestorePropertyManagers(savedPropertyManagers, level, index, reverseOperations);
        }

        /// <summary>
        /// Resets the IsDirty flags. Internal use only.
        /// </summary>
        protected virtual void ResetDirty() {
            // Dirty flags are reset on the child containers through this object's property
            // manager.
            GetChildContainers().ResetDirty(ref propertyManager);
        }

        void IPropertyManagerContainer.ResetDirty() {
            ResetDirty();
        }

        /// <summary>
        /// Sets the IsDirty flags. Internal use only.
        /// </summary>
        protected virtual void MakeSetDirty() {
            // Marks the child containers as set and dirty through this object's property manager.
            GetChildContainers().MakeSetDirty(ref propertyManager);
        }

        void IPropertyManagerContainer.MakeSetDirty() {
            MakeSetDirty();
        }

        void IPersistable.Save(IPersistWriter writer) {
            Save(writer);
        }

        /// <summary>
        /// Saves the properties of the annotation object. Internal use only.
        /// </summary>
        [CLSCompliant(false)]
        protected virtual void Save(IPersistWriter writer) {
            // The property manager is written first, then every property by name, in the order
            // Load reads them back.
            propertyManager.Save(writer);
            // AllowMove and AllowModify are written only for writers using the NullableTags style.
            bool nullableTags = (writer.Style & PersistStyles.NullableTags) != 0;
            writer.WriteObject("Tag", tag, typeof(object));
            if (nullableTags) {
                if (propertyManager.ShouldSerialize(writer, PropertyIndex.AllowMoveIndex))
                    writer.Write("AllowMove", AllowMove);
                if (propertyManager.ShouldSerialize(writer, PropertyIndex.AllowModifyIndex))
                    writer.Write("AllowModify", AllowModify);
            }
            if (propertyManager.ShouldSerialize(writer, PropertyIndex.PlotAreaOnlyIndex))
                writer.Write("PlotAreaOnly", plotAreaOnly);
            if (propertyManager.ShouldSerialize(writer, PropertyIndex.AnchorIndex))
                writer.WriteEnum("Anchor", (ulong)Anchor, typeof(AnchorStyles));
            // The working bounds are always written, and so is StoredRect below, so a drag in
            // progress survives a save.
            SerializationExtenders.Write(writer, "ObjectBounds", ObjectRect);
            if (propertyManager.ShouldSerialize(writer, PropertyIndex.PaintBeforeIndex))
                writer.Write("PaintBefore", paintBefore);
            writer.WriteObject("Border", BorderLine, typeof(Line));
            if (propertyManager.ShouldSerialize(writer, PropertyIndex.ColorIndex))
                writer.Write("Color", color);
            writer.WriteObject("ExternalUIObject", externalUIObject, null);
            if (propertyManager.ShouldSerialize(writer, PropertyIndex.PatternIndex))
                writer.WriteEnum("Pattern", (ulong)pattern, typeof(HatchStyle));
            if (propertyManager.ShouldSerialize(writer, PropertyIndex.VisibleIndex))
                writer.Write("Visible", VisibleFlag);
            SerializationExtenders.Write(writer, "Rectangle", StoredRect);
            writer.Write("NeedsMove", NeedsMove);
            writer.WriteObject("AttachInfo", (object)attachInfo, typeof(AnnotationSettings));
            // NormalizedRect is written only when its set state is recorded.
            if (propertyManager.ShouldSerialize(writer, PropertyIndex.BoundsNormalizedIndex))
                SerializationExtenders.Write(writer, "BoundsNormalized", NormalizedRect);
        }

        void IPersistable.Load(IPersistReader reader) {
            Load(reader);
        }

        /// <summary>
        /// Loads the properties of the annotation object. Internal use only.
        /// </summary>
        [CLSCompliant(false)]
        protected virtual void Load(IPersistReader reader) {
            // For each property the pattern is the same: read it only if the manager says so,
            // assign it when the read is valid, and otherwise reset it to its default when
            // refTypesNullable is true.
            propertyManager.Load(reader);
            bool nullableTags = (reader.Style & PersistStyles.NullableTags) != 0;
            // refTypesNullable is true when the reader's style lacks the Node bit.
            bool refTypesNullable = (reader.Style & PersistStyles.Node) == 0;
            // valid is cleared before each property so one property's result cannot leak into the
            // next.
            bool valid = false;

            if (propertyManager.ShouldSerialize(reader, PropertyIndex.TagIndex)) {
                object tagValue = reader.ReadObject("Tag", tag, typeof(object), out valid);
                if (valid) tag = tagValue;
            }
            if (refTypesNullable && !valid) tag = null;

            if (nullableTags) {
                valid = false;
                if (propertyManager.ShouldSerialize(reader, PropertyIndex.AllowMoveIndex)) {
                    bool allowMove = false;
                    valid = reader.Read("AllowMove", ref allowMove);
                    // The new flags are computed from the current Flags but only stored when the
                    // read succeeded.
                    MenuState moveFlags = allowMove ? (Flags | MenuState.AllowMove) : (Flags & ~MenuState.AllowMove);
                    if (valid) Flags = propertyManager.Set<MenuState>(moveFlags, PropertyIndex.AllowMoveIndex);
                }
                if (refTypesNullable && !valid) ResetAllowMove();

                valid = false;
                if (propertyManager.ShouldSerialize(reader, PropertyIndex.AllowModifyIndex)) {
                    bool allowModify = false;
                    valid = reader.Read("AllowModify", ref allowModify);
                    MenuState modifyFlags = allowModify ? (Flags | MenuState.AllowModify) : (Flags & ~MenuState.AllowModify);
                    if (valid) Flags = propertyManager.Set<MenuState>(modifyFlags, PropertyIndex.AllowModifyIndex);
                }
                if (refTypesNullable && !valid) ResetAllowModify();
            }

            valid = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.PlotAreaOnlyIndex)) {
                bool plotAreaValue = false;
                valid = reader.Read("PlotAreaOnly", ref plotAreaValue);
                if (valid) plotAreaOnly = propertyManager.Set<bool>(plotAreaValue, PropertyIndex.PlotAreaOnlyIndex);
            }
            if (refTypesNullable && !valid) ResetPlotAreaOnly();

            valid = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.AnchorIndex)) {
                AnchorStyles anchorValue = (AnchorStyles)reader.ReadEnum("Anchor", typeof(AnchorStyles), out valid);
                // The Anchor setter detaches and commits the current bounds; AttachInfo is read
                // later, so a loaded attachment still ends up in place.
                if (valid) Anchor = propertyManager.Set<AnchorStyles>(anchorValue, PropertyIndex.AnchorIndex);
            }

            valid = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.ObjectBoundsIndex)) {
                Rectangle objectBounds = default(Rectangle);
                valid = SerializationExtenders.Read(reader, "ObjectBounds", ref objectBounds);
                // Rectangles are restored straight into their fields without a commit, so the
                // three rectangles come from the stream independently.
                if (valid) ObjectRect = objectBounds;
            }
            if (refTypesNullable && !valid) ObjectRect = default(Rectangle);

            valid = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.PaintBeforeIndex)) {
                bool paintBeforeValue = false;
                valid = reader.Read("PaintBefore", ref paintBeforeValue);
                if (valid) paintBefore = propertyManager.Set<bool>(paintBeforeValue, PropertyIndex.PaintBeforeIndex);
            }
            if (refTypesNullable && !valid) ResetPaintBefore();

            valid = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.BorderIndex)) {
                Line border = (Line)reader.ReadObject("Border", BorderLine, typeof(Line), out valid);
                if (valid) BorderLine = border;
            }
            // In nullable mode a missing border leaves BorderLine null.
            if (refTypesNullable && !valid) BorderLine = null;

            valid = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.ColorIndex)) {
                Color colorValue = default(Color);
                valid = reader.Read("Color", ref colorValue);
                // Color has no reset fallback, so a missing value keeps the current color.
                if (valid) color = propertyManager.Set<Color>(colorValue, PropertyIndex.ColorIndex);
            }

            valid = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.ExternalUIObjectIndex)) {
                IHitTestElement element = (IHitTestElement)reader.ReadObject("ExternalUIObject", externalUIObject, null, out valid);
                if (valid) externalUIObject = element;
            }
            if (refTypesNullable && !valid) externalUIObject = null;

            valid = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.PatternIndex)) {
                HatchStyle patternValue = (HatchStyle)reader.ReadEnum("Pattern", typeof(HatchStyle), out valid);
                if (valid) pattern = propertyManager.Set<HatchStyle>(patternValue, PropertyIndex.PatternIndex);
            }
            if (refTypesNullable && !valid) ResetPattern();

            valid = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.VisibleIndex)) {
                bool visibleValue = false;
                valid = reader.Read("Visible", ref visibleValue);
                if (valid) VisibleFlag = propertyManager.Set<bool>(visibleValue, PropertyIndex.VisibleIndex);
            }
            if (refTypesNullable && !valid) ResetVisible();

            valid = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.RectangleIndex)) {
                Rectangle rectangle = default(Rectangle);
                valid = SerializationExtenders.Read(reader, "Rectangle", ref rectangle);
                // StoredRect is restored directly, keeping a saved mirrored rectangle as it was.
                if (valid) StoredRect = rectangle;
            }
            if (refTypesNullable && !valid) StoredRect = default(Rectangle);

            valid = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.NeedsMoveIndex)) {
                bool needsMoveValue = false;
                valid = reader.Read("NeedsMove", ref needsMoveValue);
                if (valid) NeedsMove = needsMoveValue;
            }
            if (refTypesNullable && !valid) NeedsMove = false;

            valid = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.AttachInfoIndex)) {
                AnnotationSettings settings = (AnnotationSettings)reader.ReadObject("AttachInfo", attachInfo, typeof(AnnotationSettings), out valid);
                // Loaded settings replace the current ones outright, including their Values array.
                if (valid) attachInfo = settings;
            }
            if (refTypesNullable && !valid) attachInfo = null;

            valid = false;
            if (propertyManager.ShouldSerialize(reader, PropertyIndex.BoundsNormalizedIndex)) {
                Rectangle normalized = default(Rectangle);
                valid = SerializationExtenders.Read(reader, "BoundsNormalized", ref normalized);
                // Assigned through Set so the loaded normalized bounds are recorded as set.
                if (valid) NormalizedRect = propertyManager.Set<Rectangle>(normalized, PropertyIndex.BoundsNormalizedIndex);
            }
            if (refTypesNullable && !valid) ResetBoundsNormalized();
        }

        #region Serialization and resetting support members

        /// <summary>
        /// The private ShouldSerialize methods follow the component model naming pattern and report
        /// whether each property's set state is recorded.
        /// </summary>
        private bool ShouldSerializeAllowMove() {
            return propertyManager.IsSet(PropertyIndex.AllowMoveIndex);
        }

        /// <summary>
        /// Reset the allowmove to its default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetAllowMove() {
            // The default passed is the current Flags with AllowMove set, leaving the other bits
            // as they are.
            Flags = propertyManager.Reset<MenuState>(PropertyIndex.AllowMoveIndex, Flags | MenuState.AllowMove);
        }

        private bool ShouldSerializeAllowModify() {
            return propertyManager.IsSet(PropertyIndex.AllowModifyIndex);
        }

        /// <summary>
        /// Reset the AllowModify to its default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetAllowModify() {
            // Same as ResetAllowMove, for the AllowModify bit.
            Flags = propertyManager.Reset<MenuState>(PropertyIndex.AllowModifyIndex, Flags | MenuState.AllowModify);
        }

        private bool ShouldSerializePlotAreaOnly() {
            return propertyManager.IsSet(PropertyIndex.PlotAreaOnlyIndex);
        }
        /// <summary>
        /// Reset the PlotAreaOnly to its default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetPlotAreaOnly() {
            // Defaults to false, matching a new annotation.
            plotAreaOnly = propertyManager.Reset<bool>(PropertyIndex.PlotAreaOnlyIndex, false);
        }

        private bool ShouldSerializeAnchor() {
            return propertyManager.IsSet(PropertyIndex.AnchorIndex);
        }
        /// <summary>
        /// Reset the Anchor to its default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetAnchor() {
            // Goes through the Anchor setter, so resetting the anchor also detaches the
            // annotation.
            Anchor = propertyManager.Reset<AnchorStyles>(PropertyIndex.AnchorIndex, AnchorStyles.Top | AnchorStyles.Left);
        }

        private bool ShouldSerializePaintBefore() {
            return propertyManager.IsSet(PropertyIndex.PaintBeforeIndex);
        }
        /// <summary>
        /// Reset the PaintBefore to its default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetPaintBefore() {
            // Defaults to drawing after the data.
            paintBefore = propertyManager.Reset<bool>(PropertyIndex.PaintBeforeIndex, false);
        }

        private bool ShouldSerializeColor() {
            return propertyManager.IsSet(PropertyIndex.ColorIndex);
        }
        /// <summary>
        /// Reset the color to its default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetColor() {
            // After this reset HitTestPixels treats the annotation as filled, because it compares
            // the color with Transparent and Color.Empty is a different value.
            color = propertyManager.Reset<System.Drawing.Color>(PropertyIndex.ColorIndex, System.Drawing.Color.Empty);
        }

        private bool ShouldSerializePattern() {
            return propertyManager.IsSet(PropertyIndex.PatternIndex);
        }
        /// <summary>
        /// Reset the pattern to its default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetPattern() {
            // Restores the no-hatch marker, so CreateFillBrush goes back to a solid brush.
            pattern = propertyManager.Reset<System.Drawing.Drawing2D.HatchStyle>(PropertyIndex.PatternIndex, NoPattern);
        }

        private bool ShouldSerializeVisible() {
            return propertyManager.IsSet(PropertyIndex.VisibleIndex);
        }
        /// <summary>
        /// Reset the visible to its default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetVisible() {
            // Defaults to visible.
            VisibleFlag = propertyManager.Reset<bool>(PropertyIndex.VisibleIndex, true);
        }

        private bool ShouldSerializeBoundsNormalized() {
            return propertyManager.IsSet(PropertyIndex.BoundsNormalizedIndex);
        }
        /// <summary>
        /// Reset the boundsnormalized to its default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetBoundsNormalized() {
            // Only NormalizedRect is reset; ObjectRect and StoredRect keep their values.
            NormalizedRect = propertyManager.Reset<System.Drawing.Rectangle>(PropertyIndex.BoundsNormalizedIndex, default(Rectangle));
        }
        #endregion

        static AnnotationObject() {
            // Sixteen names whose positions must match the PropertyIndex constants 0 to 15.
            propertyNames = new string[] {
                    "Tag",
                    "AllowMove",
                    "AllowModify",
                    "PlotAreaOnly",

                    "Anchor",
                    "ObjectBounds",
                    "PaintBefore",
                    "Border",
                    
                    "Color",
                    "ExternalUIObject",
                    "Pattern",
                    "Visible",
                    
                    "Rectangle",                    
                    "NeedsMove",
                    "AttachInfo",
                    "BoundsNormalized"
            };
        }

        /// <summary>
        /// Index constants shared by the property manager calls; each value is the position of its
        /// name in propertyNames.
        /// </summary>
        private static class PropertyIndex {
            public const int TagIndex = 0;
            public const int AllowMoveIndex = 1;
            public const int AllowModifyIndex = 2;
            public const int PlotAreaOnlyIndex = 3;

            public const int AnchorIndex = 4;
            public const int ObjectBoundsIndex = 5;
            public const int PaintBeforeIndex = 6;
            public const int BorderIndex = 7;

            public const int ColorIndex = 8;
            public const int ExternalUIObjectIndex = 9;
            public const int PatternIndex = 10;
            public const int VisibleIndex = 11;

            public const int RectangleIndex = 12;
            public const int NeedsMoveIndex = 13;
            public const int AttachInfoIndex = 14;
            public const int BoundsNormalizedIndex = 15;
        }
    }
}
