/*
 * Implements a chart annotation that draws a bordered box and text turned in quarter steps, and
 * lets the user edit that text in place. Selecting the annotation overlays a borderless multiline
 * TextBox on the text area. Deselecting copies the edited text back, ends an undo operation, and
 * removes the TextBox. Most public properties are routed through a PropertyManager that records
 * which values were set, so Save, Load, designer serialization and the nested save/restore of
 * manager state write and restore only those values. Fitting the box to the text needs graphics
 * from the container, so it is deferred through NeedsFit until an owner is attached.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Security;
using DravoTec.WinForms.Internal;
using SoftwareFX.WinForms.Internal;
using PropertyManager = SoftwareFX.WinForms.Internal.PropertyManager;

namespace DravoTec.WinForms.Annotation
{
public class AnnotationText: AnnotationObject, IPropertyManagerContainer
{
    /// <summary>
    /// TextFont is the explicitly set font, and null means the container's default font. SavedFont
    /// holds it while ResizeProportionally substitutes a scaled copy, and FontScaled marks that
    /// substitution until ApplyPendingRect undoes it.
    /// </summary>
    internal Font TextFont, SavedFont;
    internal bool FontScaled;
    /// <summary>
    /// Non-null exactly while the annotation is being edited, and the Active property is read
    /// straight from this.
    /// </summary>
    internal TextBox EditBox;

    internal string Content;
    /// <summary>
    /// Number of counterclockwise quarter turns. Odd values swap width and height in SizeToFit, and
    /// DrawContent turns the text rectangle this many times.
    /// </summary>
    internal int Rotation;
    internal Color InkColor;
    internal StringAlignment LineAlign, TextAlign;
    /// <summary>
    /// Property names handed to the PropertyManager, and their positions must match the constants
    /// in PropertyIndex.
    /// </summary>
    private static readonly string[] s_properties = new string[] {
        "Text", 
        "Font", 
        "TextColor", 
        "Align", 
        "LineAlignment", 
        "Orientation", 
        "Active",
        "TextStyle"};

    /// <summary>
    /// Consecutive indices into s_properties used for every m_pm call, so inserting a property
    /// means shifting both lists together.
    /// </summary>
    private static class PropertyIndex
    {
        public const int TextIndex = 0;
        public const int FontIndex = TextIndex + 1;
        public const int TextColorIndex = FontIndex + 1;
        public const int AlignIndex = TextColorIndex + 1;
        public const int LineAlignIndex = AlignIndex + 1;
        public const int OrientationIndex = LineAlignIndex + 1;
        public const int ActiveIndex = OrientationIndex + 1;
        public const int TextStyleIndex = ActiveIndex + 1;
    }

    /// <summary>
    /// Set when SizeToFit is requested without a container, and SetOwner performs the fit once an
    /// owner is attached. Manual resizing clears it so a pending fit does not override the user's
    /// size.
    /// </summary>
    internal bool NeedsFit;

    private DrawTextStyles m_textStyle;
    /// <summary>
    /// The rectangle last used by IntPaint, so the editor can follow the drawn position when it
    /// differs from NormalizedRect.
    /// </summary>
    protected Rectangle PaintedBounds;
    private PropertyManager m_pm = new PropertyManager(s_properties, new int[0]);

    /// <summary>
    /// initialize a empty annotationtext instance
    /// </summary>
    public AnnotationText()
    {
        EditBox = null;
        // Word wrap is the starting style, so a new editor wraps instead of showing scroll bars.
        m_textStyle = DrawTextStyles.WarpText;
        Rotation = 0;
        TextAlign = StringAlignment.Near;
        LineAlign = StringAlignment.Near;
        // Content is assigned directly, not through Text, so this starting value is not recorded
        // by the property manager and no fit is attempted before the object has a container.
        Content = "Text";
        this.TextColor = Color.Black;
        NeedsFit = false;
    }

    /// <summary>
    /// initialize an annotationtext insance with the specified text
    /// </summary>
    /// <param name="text"></param>
    public AnnotationText(string text)
        : this()
    {
        // The Text setter already records the value and refits, and the second SizeToFit call fits
        // the box again with the final state.
        this.Text = text;
        this.SizeToFit();
    }

    /// <summary>
    /// The box with the border width removed on every side: a 100x40 rectangle at (10,10) with a 2
    /// pixel border gives 96x36 at (12,12).
    /// </summary>
    protected virtual Rectangle TextRect
    {
        get
        {
            Rectangle r = NormalizedRect;
            r.Inflate(-BorderLine.Width, -BorderLine.Width);
            return r;
        }
    }

    protected override string Class
    {
        get
        {
            return "AnnotationText";
        }
    }
    protected override void CommitBounds(bool reAttach)
    {
        // The base class commits the new rectangle first, so the editor below is placed from the
        // updated bounds.
        base.CommitBounds(reAttach);
        this.UpdateEditorBounds();
    }

    protected override void IntPaint(IGraphicsEx gx, Brush brush, Pen pen, bool hitTest, Rectangle r)
    {
        // The paint rectangle can differ from NormalizedRect, so it is normalized and kept in
        // PaintedBounds before the box and text are drawn.
        Rectangle bounds = this.NormalizeRect(r);

        PaintedBounds = bounds;

        gx.PaintRectangle(brush, pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);

        this.DrawContent(gx);
    }

    #region size to fit functions
    /// <summary>
    /// resize the object so that text fits nicely into bounding box
    /// </summary>
    protected virtual void SizeToFit(IGraphicsEx gx)
    {
        // Measures the whole text in the current font with no width limit, so wrapping is not
        // applied and the box grows to the longest line.
        Size size = gx.MeasureString(Content, MyFont, 0, false).ToSize();

        // For a quarter or three-quarter turn the text runs vertically, so the measured width
        // becomes the box height.
        if((Rotation & 0x01) == 0x01)
        {
            // swap width and height
            int tmp = size.Width;
            size.Width = size.Height;
            size.Height =  tmp;
        }

        Rectangle r = ObjectRect;
        // Adds the border on both sides plus one pixel: text 80x14 with a 1 pixel border gives a
        // box of 83x17.
        r.Width = size.Width + BorderLine.Width * 2 + 1;
        r.Height = size.Height + BorderLine.Width * 2 + 1;
        ObjectRect = r;

        NeedsFit = false;
        // Clears the pending flag and commits without reattaching, which also moves an open
        // editor.
        CommitBounds(false);
    }
    #endregion


    internal void DrawContent (IGraphicsEx gx)
    {
        Rectangle textRect = this.TextRect;
        // Finds the centre of the text rectangle, rounded up, so turning happens about that point:
        // left 10 and right 110 give x 60.
        Point center = new Point ((textRect.Left + textRect.Right + 1) / 2, (textRect.Top + textRect.Bottom + 1) / 2);
        textRect.Offset (-center.X, -center.Y);

        for (int i = 0; i < Rotation; i++) 
            textRect = Rectangle.FromLTRB (-textRect.Top, textRect.Left, -textRect.Bottom, textRect.Right);
        
        textRect.Offset (center.X, center.Y);

        textRect = this.NormalizeRect (textRect);

        // The angle passed is the quarter-turn count times 900, so Rotation 1 gives 900. The
        // DrawText object is disposed right after drawing.
        DrawText drawText = new DrawText (InkColor, TextAlign, LineAlign, m_textStyle, Rotation * 900, true);
        drawText.DrawString(gx, MyFont, Content, ref textRect);
        drawText.Dispose();
    }

    /// <summary>
    /// A manual resize cancels any pending fit so the size chosen by the user is kept when an owner
    /// is attached.
    /// </summary>
    internal override void ResizeBy(int dx, int dy, bool commit, HitFlag handle, bool reAttach)
    {
        base.ResizeBy(dx, dy, commit, handle, reAttach);
        NeedsFit = false;
    }

    internal void UpdateEditorBounds()
    {
        // Only acts while editing. It places the TextBox over TextRect, shifted by the offset
        // between the last painted bounds and NormalizedRect, so the editor sits over the drawn
        // text.
        if (EditBox != null)
        {
            Rectangle textRect = TextRect;

            if (!PaintedBounds.IsEmpty)
            {
                int dx = PaintedBounds.X - NormalizedRect.X;
                int dy = PaintedBounds.Y - NormalizedRect.Y;
                textRect.X += dx;
                textRect.Y += dy;
            }

            EditBox.Location = new Point (textRect.X, textRect.Y);
            EditBox.Width = textRect.Width;
            EditBox.Height = textRect.Height;
            EditBox.Refresh ();
        }
    }

    internal void FocusEditor ()
    {
        // Focusing can throw SecurityException under restricted permissions, and that case is
        // ignored so editing still starts without focus.
        try
        {
            if (EditBox != null)
            {
                EditBox.Focus();
                EditBox.SelectAll ();
            }
        }
        catch (SecurityException)
        {
        }
    }

    internal override void SetOwner(Annotations owner)
    {
        // Detaching closes an open editor first, so its text is copied back while the owner and
        // chart are still reachable.
        if (owner == null)
            ApplySelectedState(false);

        base.SetOwner(owner);

        // After an owner is attached, a fit that was deferred for lack of a container is carried
        // out.
        if (NeedsFit)
            SizeToFit();
    }

    /// <summary>
    /// The explicit font if one is set, otherwise the container's default font, and null when there
    /// is neither.
    /// </summary>
    protected Font MyFont
    {
        get
        {
            if (TextFont != null)
                return TextFont;

            if (Container == null)
                return null;

            return Container.DefaultFont ();
        }
    }

    internal override HitFlag HitTestPixels(Point p)
    {
        Rectangle textRect;
        HitFlag hit;

        // A hidden annotation is never hit. Resize handles are tested before the body so they win
        // over the interior.
        if (!VisibleFlag)
            return HitFlag.NoHit;

        hit = HitTestHandles (p);

        if (hit > 0)
            return hit;

        // While not editing and modifiable, a point inside the text area offers move and both
        // resize kinds.
        if (EditBox == null && AllowModify)
        {
            textRect = TextRect;

            if (textRect.Contains (p))
                return HitFlag.Move | HitFlag.ResizeL | HitFlag.ResizeP;
        }

        // Otherwise the hit area is the box grown by 3 pixels on each side, so points just outside
        // the border still select it.
        textRect = NormalizedRect;
        textRect.Inflate (3, 3);

        if (!textRect.Contains (p))
            return HitFlag.NoHit;

        hit = HitFlag.Select;

        // Move and Modify are added only when the matching Allow flag is set, so a locked
        // annotation can only be selected.
        if (AllowMove)
            hit |= HitFlag.Select | HitFlag.Move;

        if (AllowModify)
            hit |= HitFlag.Modify;

        return hit;
    }

    internal override void ApplySelectedState(bool isSelected)
    {
        // Does nothing when the editor's presence already matches the requested state, so repeated
        // calls neither create a second TextBox nor dispose a missing one.
        if ((EditBox != null) == isSelected)
            return;

        if (isSelected)
        {
            EditBox = new TextBox();
            EditBox.Font = this.MyFont;
            EditBox.Location = new Point (0, 0);
            EditBox.Text = Content;
            EditBox.BorderStyle = BorderStyle.None;
            EditBox.AcceptsReturn = true;
            EditBox.Multiline = true;

            // A transparent fill would show the chart through the editor, so white is used. Any
            // other fill is made fully opaque.
            if (color == Color.Transparent)
            {
                EditBox.BackColor = Color.White;
            }
            else
            {
                EditBox.BackColor = Color.FromArgb (255, color);
            }

            // With word wrap on the editor wraps lines, and without it scroll bars are offered for
            // long lines.
            if ((m_textStyle & DrawTextStyles.WarpText) != 0)
                EditBox.WordWrap = true;
            else
                EditBox.ScrollBars = ScrollBars.Both;

            // Bounds are set before the TextBox is parented and shown, so it appears directly over
            // the text.
            UpdateEditorBounds ();
            EditBox.Parent = (Control)Container.Window;
            EditBox.Show();
            FocusEditor ();
        }
        else
        {
            // update text
            EditBox.SelectAll();

            if (EditBox.SelectedText != Content)
            {
                Text = EditBox.SelectedText;

                if (OwnerAnnotations.Chart != null)
                    OwnerAnnotations.Chart.UndoRedo.EndOperation ("Annotation Text");
            }

            // Hiding and detaching the TextBox may throw SecurityException, which is ignored so
            // the TextBox is still disposed and the reference cleared.
            try
            {
                EditBox.Hide();
                EditBox.Parent.Controls.Remove (EditBox);
            }
            catch (SecurityException)
            {
            }
            EditBox.Dispose();
            EditBox = null;

            // Focus returns to the parent of the container's window, so keystrokes no longer go to
            // the removed editor.
            if (Container != null)
            {
                try
                {
                    Control ctl = (Control)Container.Window;
                    ctl.Parent.Focus();
                }
                catch (SecurityException)
                {
                }
            }
        }

        // Repaints in both directions so the drawn text replaces the editor, or the editor state
        // is shown.
        InvalidateWindow();
    }

    internal override void RotateAroundPoint(bool clockWise, Point center)
    {
        // Keeps Rotation in 0..3. Clockwise subtracts one quarter turn by adding 3 modulo 4, so 0
        // becomes 3, while counterclockwise turns 3 into 0.
        if (clockWise)
        {
            Rotation = (Rotation + 3) % 4;
        }
        else
        {
            Rotation = (Rotation + 1) % 4;
        }

        base.RotateAroundPoint (clockWise, center);
    }

    internal override bool ResizeProportionally(Point newSize, Point oldSize)
    {
        bool ret = base.ResizeProportionally(newSize, oldSize);

        // Only a successful shrink in height scales the font, so the text keeps fitting a smaller
        // box during a proportional resize.
        if (ret && newSize.Y < oldSize.Y)
        {
            // resize font etc
            Font nf = this.MyFont;

            // Converts points to pixels at 96 per 72 and scales by the height ratio: a 12 point
            // font is 16 pixels, and halving the height gives 8 pixels.
            Font newFont = new Font
                (nf.FontFamily, nf.SizeInPoints * 96f / 72f * newSize.Y / oldSize.Y, nf.Style, GraphicsUnit.Pixel, nf.GdiCharSet, nf.GdiVerticalFont);

            // The previous font, which may be null for the default font, is kept so
            // ApplyPendingRect can bring it back.
            SavedFont = TextFont;
            TextFont = newFont;
            FontScaled = true;
        }

        return ret;
    }

    internal override void ApplyPendingRect()
    {
        base.ApplyPendingRect();

        // undo font
        if (FontScaled)
        {
            TextFont.Dispose();
            TextFont = SavedFont;
            SavedFont = null;
            FontScaled = false;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (TextFont != null)
        {
            TextFont.Dispose();
            TextFont = null;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// text for this annotation
    /// </summary>
    public string Text
    {
        get
        {
            return Content;
        }
        set
        {
            // The manager records the value as set. The box is then refitted, which is deferred if
            // there is no container yet.
            Content = m_pm.Set<string>(value, PropertyIndex.TextIndex);
            this.SizeToFit();
        }
    }

    public Font Font
    {
        get
        {
            return TextFont;
        }
        set
        {
            // Assigning a font also refits the box. Null falls back to the container's default
            // font through MyFont.
            TextFont = m_pm.Set<Font>(value, PropertyIndex.FontIndex);
            this.SizeToFit();
        }
    }

    public Color TextColor
    {
        get
        {
            return InkColor;
        }
        set
        {
            InkColor = m_pm.Set<Color>(value, PropertyIndex.TextColorIndex);
        }
    }

    /// <summary>
    /// returns alignment in x
    /// </summary>
    public StringAlignment Align
    {
        get
        {
            return TextAlign;
        }
        set
        {
            TextAlign = m_pm.Set<StringAlignment>(value, PropertyIndex.AlignIndex);
        }
    }

    /// <summary>
    /// returns alignment in y
    /// </summary>
    public StringAlignment LineAlignment
    {
        get
        {
            return LineAlign;
        }
        set
        {
            LineAlign = m_pm.Set<StringAlignment>(value, PropertyIndex.LineAlignIndex);
        }
    }

    /// <summary>
    /// determines orientation of text
    /// </summary>
    public int Orientation
    {
        get
        {
            return Rotation;
        }
        set
        {
            // Unlike Text and Font, changing the orientation does not refit the box.
            Rotation = m_pm.Set<int>(value, PropertyIndex.OrientationIndex);
        }
    }

    /// <summary>
    /// resizes the bounds-rectangle to fit the text
    /// </summary>
    public void SizeToFit()
    {
        // Measuring needs graphics from the container, so without one the fit is only flagged and
        // is done later by SetOwner.
        if (Container != null)
        {
            IGraphicsEx gx = Container.CreateGraphics();
            SizeToFit (gx);
            ((System.IDisposable)gx).Dispose();
        }
        else
        {
            NeedsFit = true;
        }
    }


    /// <summary>
    /// Private route for style changes, so WordWrap and Clip updates are recorded by the property
    /// manager.
    /// </summary>
    private DrawTextStyles TextStyle
    {
        get
        {
            return m_textStyle;
        }
        set
        {
            m_textStyle = m_pm.Set<DrawTextStyles>(value, PropertyIndex.TextStyleIndex);
        }
    }

    public bool WordWrap
    {
        get
        {
            return ((m_textStyle & DrawTextStyles.WarpText) != 0);
        }
        set
        {
            if (value)
            {
                TextStyle |= DrawTextStyles.WarpText;
            }
            else
            {
                TextStyle &= ~DrawTextStyles.WarpText;
            }
        }
    }

    /// <summary>
    /// Clip reads as true when the Clip style bit is clear, and setting it to false sets that bit.
    /// </summary>
    public bool Clip
    {
        get
        {
            return ((m_textStyle & DrawTextStyles.Clip) == 0);
        }
        set
        {
            if (!value)
            {
                TextStyle |= DrawTextStyles.Clip;
            }
            else
            {
                TextStyle &= ~DrawTextStyles.Clip;
            }
        }
    }

    /// <summary>
    /// whether the user wants to edit the text.
    /// </summary>
    public bool Active
    {
        get
        {
            return this.EditBox != null;
        }
        // Switching opens or closes the in-place editor through ApplySelectedState, and setting
        // the current value does nothing.
        set
        {
            if (value == Active)
                return;

            ApplySelectedState(value);
        }
    }

    private PropertyManager.ContainerCollection GetContainers()
    {
        return null;
    }

    [CLSCompliant(false)]
    protected override void ResolveNestedProperties(
        BinaryWriter savedPropertyManagers, 
        int level, 
        int index, 
        bool reverseOperations, 
        out bool isAnyPropertySet, 
        out bool isAnyPropertyDirty)
    {
        // This manager's state is written at the given level and index, and the base class's state
        // one level deeper at index 0. RestorePropertyManagers reads them back in the same layout.
        m_pm.SaveState(savedPropertyManagers, level, index);

        base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);

        // The flags report whether anything is set or dirty in either this object's manager or the
        // base's.
        isAnyPropertySet = isAnyPropertySet || m_pm.IsAnySet;
        isAnyPropertyDirty = isAnyPropertyDirty || m_pm.IsAnyDirty;
    }

    [CLSCompliant(false)]
    protected override void RestorePropertyManagers(
        BinaryReader savedPropertyManagers, 
        int level, 
        int index, 
        bool reverseOperations)
    {
        m_pm.RestoreFromState(savedPropertyManagers, level, index);

        base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
    }

    protected override void ResetDirty()
    {
        base.ResetDirty();
        m_pm.ResetDirty();
    }

    protected override void MakeSetDirty()
    {
        base.MakeSetDirty();
        m_pm.MakeSetDirty();
    }

    [CLSCompliant(false)]
    protected override void Save(IPersistWriter writer)
    {
        // The base class and the manager state are written first. Each property follows only when
        // the manager says it should be serialized, in the same order and under the same names
        // that Load reads.
        base.Save (writer);

        this.m_pm.Save (writer);

        if (m_pm.ShouldSerialize(writer, PropertyIndex.TextIndex))
            writer.Write ("Text", Content);

        if (m_pm.ShouldSerialize(writer, PropertyIndex.FontIndex))
            writer.Write ("Font", TextFont);

        if (m_pm.ShouldSerialize(writer, PropertyIndex.TextColorIndex))
            writer.Write ("TextColor", InkColor);

        if (m_pm.ShouldSerialize(writer, PropertyIndex.AlignIndex))
            writer.WriteEnum ("Align", (ulong)this.TextAlign, typeof (StringAlignment));

        if (m_pm.ShouldSerialize(writer, PropertyIndex.LineAlignIndex))
            writer.WriteEnum ("LineAlignment", (ulong)LineAlign, typeof (StringAlignment));

        if (m_pm.ShouldSerialize(writer, PropertyIndex.OrientationIndex))
            writer.Write ("Orientation", Rotation);

        if (m_pm.ShouldSerialize(writer, PropertyIndex.ActiveIndex))
            writer.Write ("Active", this.Active);

        if (m_pm.ShouldSerialize(writer, PropertyIndex.TextStyleIndex))
            writer.WriteEnum ("TextStyle", (ulong)this.m_textStyle, typeof (DrawTextStyles));
    }

    [CLSCompliant(false)]
    protected override void Load (IPersistReader reader)
    {
        base.Load(reader);

        m_pm.Load(reader);

        // Outside node style, a property that is missing from the stream is reset to its default.
        // Reading in node style leaves missing properties unchanged.
        bool notNode = (reader.Style & PersistStyles.Node) == 0;
        bool found;

        found = false;
        if (m_pm.ShouldSerialize(reader, PropertyIndex.TextIndex))
        {
            string __text = null;
            found = reader.Read ("Text", ref __text);
            if (found)
                Content = m_pm.Set<string>(__text, PropertyIndex.TextIndex);
        }
        if (notNode && !found)
            ResetText();

        found = false;
        if (m_pm.ShouldSerialize(reader, PropertyIndex.FontIndex))
        {
            Font __font = null;
            found = reader.Read ("Font", ref __font);
            if (found)
                TextFont = m_pm.Set<Font>(__font, PropertyIndex.FontIndex);
        }
        if (notNode && !found)
            ResetFont();

        found = false;
        if (m_pm.ShouldSerialize(reader, PropertyIndex.TextColorIndex))
        {
            Color __textColor = default (Color);
            found = reader.Read ("TextColor", ref __textColor);
            if (found)
                InkColor = m_pm.Set<Color>(__textColor, PropertyIndex.TextColorIndex);
        }
        if (notNode && !found)
            ResetTextColor();

        found = false;
        if (m_pm.ShouldSerialize(reader, PropertyIndex.AlignIndex))
        {
            StringAlignment __align = (StringAlignment)reader.ReadEnum("Align", typeof(StringAlignment), out found);
            if (found)
                this.TextAlign = m_pm.Set<StringAlignment>(__align, PropertyIndex.AlignIndex);
        }
        if (notNode && !found)
            ResetAlign();

        found = false;
        if (m_pm.ShouldSerialize(reader, PropertyIndex.LineAlignIndex))
        {
            StringAlignment __lineAlign = (StringAlignment)reader.ReadEnum("LineAlignment", typeof(StringAlignment), out found);
            if (found)
                this.LineAlign = m_pm.Set<StringAlignment>(__lineAlign, PropertyIndex.LineAlignIndex);
        }
        if (notNode && !found)
            ResetLineAlignment();

        found = false;
        if (m_pm.ShouldSerialize(reader, PropertyIndex.OrientationIndex))
        {
            int __orientation = 0;
            found = reader.Read ("Orientation", ref __orientation);
            if (found)
                Rotation = m_pm.Set<int>(__orientation, PropertyIndex.OrientationIndex);
        }
        if (notNode && !found)
            ResetOrientation();

        found = false;
        if (m_pm.ShouldSerialize(reader, PropertyIndex.ActiveIndex))
        {
            bool __active = false;
            found = reader.Read ("Active", ref __active);
            // Loading Active as true opens the editor through the property setter, so loading can
            // create the TextBox.
            if (found)
                Active = m_pm.Set<bool>(__active, PropertyIndex.ActiveIndex);
        }
        if (notNode && !found)
            ResetActive();

        // A missing TextStyle leaves m_textStyle unchanged, because this property has no reset
        // fallback.
        if (m_pm.ShouldSerialize(reader, PropertyIndex.TextStyleIndex))
        {
            DrawTextStyles __textStyle = (DrawTextStyles)reader.ReadEnum("TextStyle", typeof(DrawTextStyles), out found);
            if (found)
                this.m_textStyle = m_pm.Set<DrawTextStyles>(__textStyle, PropertyIndex.TextStyleIndex);
        }
    }

    #region Text

    #region Serialization

    /// <summary>
    /// Determines whether the Text property should be serialized
    /// by a visual designer.
    /// </summary>
    /// <returns>If the property is set, true; otherwise, false.</returns>
    private bool ShouldSerializeText()
    {
        return m_pm.IsSet(PropertyIndex.TextIndex);
    }

    /// <summary>
    /// Resets the property value to its default.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetText()
    {
        // Resets to null, not to the constructor's starting text, and unlike the Text setter it
        // does not refit the box.
        Content = m_pm.Reset<String>(PropertyIndex.TextIndex, default(String));
    }

    #endregion

    #endregion

    #region Font

    #region Serialization

    /// <summary>
    /// Determines whether the Font property should be serialized
    /// by a visual designer.
    /// </summary>
    /// <returns>If the property is set, true; otherwise, false.</returns>
    private bool ShouldSerializeFont()
    {
        return m_pm.IsSet(PropertyIndex.FontIndex);
    }

    /// <summary>
    /// Resets the property value to its default.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetFont()
    {
        TextFont = m_pm.Reset<Font>(PropertyIndex.FontIndex, null);
    }

    #endregion

    #endregion

    #region TextColor

    #region Serialization

    /// <summary>
    /// Determines whether the TextColor property should be serialized
    /// by a visual designer.
    /// </summary>
    /// <returns>If the property is set, true; otherwise, false.</returns>
    private bool ShouldSerializeTextColor()
    {
        return m_pm.IsSet(PropertyIndex.TextColorIndex);
    }

    /// <summary>
    /// Resets the property value to its default.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetTextColor()
    {
        // The default is Color.Empty, not the black that the constructor assigns.
        InkColor = m_pm.Reset<Color>(PropertyIndex.TextColorIndex, Color.Empty);
    }

    #endregion

    #endregion

    #region Align

    #region Serialization

    /// <summary>
    /// Determines whether the Align property should be serialized
    /// by a visual designer.
    /// </summary>
    /// <returns>If the property is set, true; otherwise, false.</returns>
    private bool ShouldSerializeAlign()
    {
        return m_pm.IsSet(PropertyIndex.AlignIndex);
    }

    /// <summary>
    /// Resets the property value to its default.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetAlign()
    {
        TextAlign = m_pm.Reset<StringAlignment>(PropertyIndex.AlignIndex, StringAlignment.Near);
    }

    #endregion

    #endregion

    #region LineAlignment

    #region Serialization

    /// <summary>
    /// Determines whether the LineAlignment property should be serialized
    /// by a visual designer.
    /// </summary>
    /// <returns>If the property is set, true; otherwise, false.</returns>
    private bool ShouldSerializeLineAlignment()
    {
        return m_pm.IsSet(PropertyIndex.LineAlignIndex);
    }

    /// <summary>
    /// Resets the property value to its default.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetLineAlignment()
    {
        LineAlign = m_pm.Reset<StringAlignment>(PropertyIndex.LineAlignIndex, StringAlignment.Near);
    }

    #endregion

    #endregion

    #region Orientation

    #region Serialization

    /// <summary>
    /// Determines whether the Orientation property should be serialized
    /// by a visual designer.
    /// </summary>
    /// <returns>If the property is set, true; otherwise, false.</returns>
    private bool ShouldSerializeOrientation()
    {
        return m_pm.IsSet(PropertyIndex.OrientationIndex);
    }

    /// <summary>
    /// Resets the property value to its default.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetOrientation()
    {
        Rotation = m_pm.Reset<int>(PropertyIndex.OrientationIndex, 0);
    }

    #endregion

    #endregion

    #region Active

    #region Serialization

    /// <summary>
    /// Determines whether the Active property should be serialized
    /// by a visual designer.
    /// </summary>
    /// <returns>If the property is set, true; otherwise, false.</returns>
    private bool ShouldSerializeActive()
    {
        return m_pm.IsSet(PropertyIndex.ActiveIndex);
    }

    /// <summary>
    /// Resets the property value to its default.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetActive()
    {
        // Goes through the Active setter, so an open editor is closed and its text copied back.
        Active = m_pm.Reset<bool>(PropertyIndex.ActiveIndex, false);
    }

    #endregion

    #endregion

    #region TextStyle

    #region Serialization

    /// <summary>
    /// Determines whether the TextStyle property should be serialized
    /// by a visual designer.
    /// </summary>
    /// <returns>If the property is set, true; otherwise, false.</returns>
    private bool ShouldSerializeTextStyle()
    {
        return m_pm.IsSet(PropertyIndex.TextStyleIndex);
    }

    /// <summary>
    /// Resets the property value to its default.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetTextStyle()
    {
        m_textStyle = m_pm.Reset<DrawTextStyles>(PropertyIndex.TextStyleIndex, default(DrawTextStyles));
    }

    #endregion

    #endregion
}
}
