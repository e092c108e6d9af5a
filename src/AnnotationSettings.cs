/*
 * Holds an annotation's placement settings (data values, attach mode, X and Y axes, and horizontal
 * and vertical text alignment) and persists them through a PropertyManager keyed by fixed property
 * indices. Each setter and reset goes through the manager with its property's index and stores
 * what the manager returns. Save and Load move the values by name, handling attach mode, axes and
 * alignments only when the manager's ShouldSerialize check passes. The IPropertyManagerContainer
 * members save, restore and change the manager's state, then pass the manager and the two axis
 * objects one level deeper.
 */
using SoftwareFX.WinForms.Internal;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
namespace DravoTec.WinForms.Annotation
{
  /// <summary>
  /// Implements two persistence paths: IPersistable for named values through Save and Load, and
  /// IPropertyManagerContainer for the manager's binary state. Each explicit interface member only
  /// forwards to a private underscored method.
  /// </summary>
  internal sealed class AnnotationSettings : IPersistable, IPropertyManagerContainer
  {
    // Constructors
    public AnnotationSettings()
    {
      // These are assigned straight to the fields, not through the manager, so Center becomes the
      // starting value without a Set call; it matches the default the alignment Reset methods
      // pass.
      _HorizontalAlignment = StringAlignment.Center;
      _VerticalAlignment = StringAlignment.Center;
    }

    // Properties
    public double[] Values
    {
      get { return _m_Values; }
      // Storing what Set returns keeps the field tied to index 0 in the manager; every setter
      // below follows this pattern with its own index.
      set { _m_Values = _m_Manager.Set<double[]>(value, PropertyIndex.ValuesIndex); }
    }

    public AttachMode Attachment
    {
      get { return _AttachMode; }
      set { _AttachMode = _m_Manager.Set<AttachMode>(value, PropertyIndex.AttachmentIndex); }
    }

    public AxisX XAxis
    {
      get { return _AxisX; }
      set { _AxisX = _m_Manager.Set<AxisX>(value, PropertyIndex.XAxisIndex); }
    }

    public AxisY YAxis
    {
      get { return _AxisY; }
      set { _AxisY = _m_Manager.Set<AxisY>(value, PropertyIndex.YAxisIndex); }
    }

    public StringAlignment HorizontalAlignment
    {
      get { return _HorizontalAlignment; }
      set { _HorizontalAlignment = _m_Manager.Set<StringAlignment>(value, PropertyIndex.HorizontalAlignmentIndex); }
    }

    public StringAlignment VerticalAlignment
    {
      get { return _VerticalAlignment; }
      set { _VerticalAlignment = _m_Manager.Set<StringAlignment>(value, PropertyIndex.VerticalAlignmentIndex); }
    }

    /// <summary>
    /// Hidden from code completion; hands the manager the attachment index together with
    /// AttachMode.None as the default, and stores the result.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetAttachment()
    {
      _AttachMode = _m_Manager.Reset<AttachMode>(PropertyIndex.AttachmentIndex, AttachMode.None);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetHorizontalAlignment()
    {
      _HorizontalAlignment = _m_Manager.Reset<StringAlignment>(PropertyIndex.HorizontalAlignmentIndex, StringAlignment.Center);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetVerticalAlignment()
    {
      _VerticalAlignment = _m_Manager.Reset<StringAlignment>(PropertyIndex.VerticalAlignmentIndex, StringAlignment.Center);
    }

    /// <summary>
    /// Builds a new two-slot collection on each call, pairing each axis object with its property
    /// index, so the nested operations always get the axes currently held in the fields.
    /// </summary>
    PropertyManager.ContainerCollection _MakeNestedPropertiesContainer()
    {
      PropertyManager.ContainerCollection container = new PropertyManager.ContainerCollection(2);
      container.Add(_AxisX, PropertyIndex.XAxisIndex);
      container.Add(_AxisY, PropertyIndex.YAxisIndex);
      return container;
    }

    void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter writer, int depth, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
    {
      _ResolveNestedProperties(writer, depth, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
    }

    void _ResolveNestedProperties(BinaryWriter writer, int depth, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
    {
      // The manager writes its own state at this depth and index before the axes are visited;
      // _RestorePropertyManagers reads in the same order, so the two must stay in step.
      _m_Manager.SaveState(writer, depth, index);
      // Both flags must be definitely assigned before they can be passed by ref; the nested call
      // then updates them.
      isAnyPropertySet = isAnyPropertyDirty = false;
      // The axes are handled one level deeper, starting at index 0; passing the manager by ref
      // lets the call replace it.
      _MakeNestedPropertiesContainer().ResolveNestedProperties(ref _m_Manager, writer, depth + 1, 0, reverseOperations, ref isAnyPropertySet, ref isAnyPropertyDirty);
    }

    void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader reader, int depth, int index, bool reverseOperations)
    {
      _RestorePropertyManagers(reader, depth, index, reverseOperations);
    }

    void _RestorePropertyManagers(BinaryReader reader, int depth, int index, bool reverseOperations)
    {
      // Reads the manager's state first, then the axes at depth + 1, mirroring the write order in
      // _ResolveNestedProperties.
      _m_Manager.RestoreFromState(reader, depth, index);
      _MakeNestedPropertiesContainer().RestorePropertyManagers(ref _m_Manager, reader, depth + 1, 0, reverseOperations);
    }

    /// <summary>
    /// Hands the manager and both axes to a freshly built container; _MakeSetDirty below takes the
    /// same route.
    /// </summary>
    void _ResetDirty()
    {
      _MakeNestedPropertiesContainer().ResetDirty(ref _m_Manager);
    }

    void IPropertyManagerContainer.ResetDirty()
    {
      _ResetDirty();
    }

    void _MakeSetDirty()
    {
      _MakeNestedPropertiesContainer().MakeSetDirty(ref _m_Manager);
    }

    void IPropertyManagerContainer.MakeSetDirty()
    {
      _MakeSetDirty();
    }

    void IPersistable.Save(IPersistWriter writer)
    {
      _Save(writer);
    }

    void _Save(IPersistWriter writer)
    {
      // The manager's own data is written before any named value, and _Load reads it in the same
      // position.
      _m_Manager.Save(writer);
      // Values is written on every save; the properties after it are written only when the
      // manager's ShouldSerialize check for their index passes.
      writer.WriteArray("Values", _m_Values, typeof (double[]), null);
      if (_m_Manager.ShouldSerialize(writer, PropertyIndex.AttachmentIndex))
        writer.WriteEnum("AttachMode", (ulong) _AttachMode, typeof (AttachMode));
      if (_m_Manager.ShouldSerialize(writer, PropertyIndex.XAxisIndex))
        writer.WriteObject("AxisX", _AxisX, typeof (AxisX));
      if (_m_Manager.ShouldSerialize(writer, PropertyIndex.YAxisIndex))
        writer.WriteObject("AxisY", _AxisY, typeof (AxisY));
      if (_m_Manager.ShouldSerialize(writer, PropertyIndex.HorizontalAlignmentIndex))
        writer.WriteEnum("HorizontalAlignment", (ulong) _HorizontalAlignment, typeof (StringAlignment));
      if (_m_Manager.ShouldSerialize(writer, PropertyIndex.VerticalAlignmentIndex))
        writer.WriteEnum("VerticalAlignment", (ulong) _VerticalAlignment, typeof (StringAlignment));
    }

    void IPersistable.Load(IPersistReader reader)
    {
      _Load(reader);
    }

    void _Load(IPersistReader reader)
    {
      _m_Manager.Load(reader);
      // reset is true when the reader's style lacks the Node flag. In that case a property missing
      // from the stream falls back to a default: null for Values and the axes, None for attach
      // mode, Center for the alignments. With Node set, a missing property keeps its current
      // value.
      bool reset = (reader.Style & PersistStyles.Node) == 0;
      bool found = false;
      if (_m_Manager.ShouldSerialize(reader, PropertyIndex.ValuesIndex))
      {
        double[] values = (double[]) reader.ReadArray("Values", null, typeof (double[]), null, out found);
        if (found)
          _m_Values = values;
      }
      if (reset && !found)
        _m_Values = null;

      // found is cleared before each property so that a hit on one property cannot stop the next
      // one from being reset.
      found = false;
      if (_m_Manager.ShouldSerialize(reader, PropertyIndex.AttachmentIndex))
      {
        AttachMode attachMode = (AttachMode) reader.ReadEnum("AttachMode", typeof (AttachMode), out found);
        if (found)
          _AttachMode = _m_Manager.Set<AttachMode>(attachMode, PropertyIndex.AttachmentIndex);
      }
      if (reset && !found)
        ResetAttachment();

      found = false;
      if (_m_Manager.ShouldSerialize(reader, PropertyIndex.XAxisIndex))
      {
        // The current axis is passed to the reader as the existing value.
        AxisX axis = (AxisX) reader.ReadObject("AxisX", _AxisX, typeof (AxisX), out found);
        if (found)
          _AxisX = _m_Manager.Set<AxisX>(axis, PropertyIndex.XAxisIndex);
      }
      // On reset, the axis is set to null through the manager rather than keeping the previous
      // object.
      if (reset && !found)
        _AxisX = _m_Manager.Reset<AxisX>(PropertyIndex.XAxisIndex, null);

      found = false;
      if (_m_Manager.ShouldSerialize(reader, PropertyIndex.YAxisIndex))
      {
        AxisY axis = (AxisY) reader.ReadObject("AxisY", _AxisY, typeof (AxisY), out found);
        if (found)
          _AxisY = _m_Manager.Set<AxisY>(axis, PropertyIndex.YAxisIndex);
      }
      if (reset && !found)
        _AxisY = _m_Manager.Reset<AxisY>(PropertyIndex.YAxisIndex, null);

      found = false;
      if (_m_Manager.ShouldSerialize(reader, PropertyIndex.HorizontalAlignmentIndex))
      {
        StringAlignment alignment = (StringAlignment) reader.ReadEnum("HorizontalAlignment", typeof (StringAlignment), out found);
        if (found)
          _HorizontalAlignment = _m_Manager.Set<StringAlignment>(alignment, PropertyIndex.HorizontalAlignmentIndex);
      }
      if (reset && !found)
        ResetHorizontalAlignment();

      found = false;
      if (_m_Manager.ShouldSerialize(reader, PropertyIndex.VerticalAlignmentIndex))
      {
        StringAlignment alignment2 = (StringAlignment) reader.ReadEnum("VerticalAlignment", typeof (StringAlignment), out found);
        if (found)
          _VerticalAlignment = _m_Manager.Set<StringAlignment>(alignment2, PropertyIndex.VerticalAlignmentIndex);
      }
      if (reset && !found)
        ResetVerticalAlignment();
    }

    /// <summary>
    /// Reports whether the manager has the attachment index marked as set; the two alignment checks
    /// below work the same way on their indices.
    /// </summary>
    bool ShouldSerializeAttachMode()
    {
      return _m_Manager.IsSet(PropertyIndex.AttachmentIndex);
    }

    bool ShouldSerializeHorizontalAlignment()
    {
      return _m_Manager.IsSet(PropertyIndex.HorizontalAlignmentIndex);
    }

    bool ShouldSerializeVerticalAlignment()
    {
      return _m_Manager.IsSet(PropertyIndex.VerticalAlignmentIndex);
    }


    // Fields
    double[] _m_Values;
    AttachMode _AttachMode;
    StringAlignment _HorizontalAlignment;
    StringAlignment _VerticalAlignment;
    AxisX _AxisX;
    AxisY _AxisY;
    /// <summary>
    /// The PropertyIndex constants are positions in this array (for example, index 4 is
    /// HorizontalAlignment), so adding or reordering a property means changing both together.
    /// </summary>
    static readonly string[] _SM_PropertyNames = new string[] { "Values", "AttachMode", "AxisX", "AxisY", "HorizontalAlignment", "VerticalAlignment" };
    /// <summary>
    /// Field initializers run before the constructor body, so the manager exists before any setter
    /// or reset can be called.
    /// </summary>
    PropertyManager _m_Manager = new PropertyManager(_SM_PropertyNames, new int[1]);

    // Nested Types
    static class PropertyIndex
    {
      // Constants
      public const int ValuesIndex = 0, AttachmentIndex = 1, XAxisIndex = 2, YAxisIndex = 3, HorizontalAlignmentIndex = 4, VerticalAlignmentIndex = 5;
    }

  }

}
