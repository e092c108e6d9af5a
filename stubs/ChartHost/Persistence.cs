// Stand-in for the chart host library: binary persistence of named records, read back by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using DravoTec.WinForms.SerializerCore;

namespace DravoTec.WinForms.SerializerCore
{
    // The tag in front of each record of the binary format.
    public enum ValueTag : byte
    {
        End, Null, Bool, Int, String, Color, Font, Rectangle, Enum, Array, Primitive, Object, Collection
    }
}

namespace SoftwareFX.WinForms.Internal
{
    [Flags]
    public enum PersistStyles
    {
        None = 0,
        Node = 1,           // a partial load: what is missing keeps its value
        NullableTags = 2    // AllowMove and AllowModify are saved
    }

    public interface IPersistable
    {
        void Save(IPersistWriter writer);
        void Load(IPersistReader reader);
    }

    public interface IPersistBase
    {
        PersistStyles Style { get; set; }
        void Start(object root, string name);
    }

    public interface IPersistWriter : IPersistBase
    {
        void Write(string name, bool value);
        void Write(string name, int value);
        void Write(string name, string value);
        void Write(string name, Color value);
        void Write(string name, Font value);
        void Write(string name, Rectangle value);
        void WriteEnum(string name, ulong value, Type type);
        void WriteArray(string name, Array value, Type type, Type itemType);
        void WriteObject(string name, object value, Type type);
        void WriteCollection(string name, IEnumerable value, Type type, Type itemType);
    }

    public interface IPersistReader : IPersistBase
    {
        bool Read(string name, ref bool value);
        bool Read(string name, ref int value);
        bool Read(string name, ref string value);
        bool Read(string name, ref Color value);
        bool Read(string name, ref Font value);
        bool Read(string name, ref Rectangle value);
        ulong ReadEnum(string name, Type type, out bool found);
        object ReadArray(string name, Array value, Type type, Type itemType, out bool found);
        object ReadObject(string name, object value, Type type, out bool found);
        object ReadCollection(string name, IList value, Type type, Type itemType, out bool found);
    }

    // BinaryWriter keeps no buffer of its own: each record reaches the stream as it is written.
    public sealed class PersistBinaryWrite : IPersistWriter
    {
        private readonly BinaryWriter writer;

        public PersistBinaryWrite(Stream stream) { writer = new BinaryWriter(stream); }

        public PersistStyles Style { get; set; }

        public void Start(object root, string name) { writer.Write(name); }

        private void Begin(string name, ValueTag tag)
        {
            writer.Write((byte)tag);
            writer.Write(name);
        }

        public void Write(string name, bool value) { Begin(name, ValueTag.Bool); writer.Write(value); }
        public void Write(string name, int value) { Begin(name, ValueTag.Int); writer.Write(value); }

        public void Write(string name, string value)
        {
            if (value == null) { Begin(name, ValueTag.Null); return; }
            Begin(name, ValueTag.String);
            writer.Write(value);
        }

        public void Write(string name, Color value)
        {
            Begin(name, ValueTag.Color);
            writer.Write(value.IsKnownColor ? (byte)1 : value.IsEmpty ? (byte)0 : (byte)2);
            writer.Write(value.IsKnownColor ? (int)value.ToKnownColor() : value.ToArgb());
        }

        public void Write(string name, Font value)
        {
            if (value == null) { Begin(name, ValueTag.Null); return; }
            Begin(name, ValueTag.Font);
            writer.Write(value.FontFamily.Name);
            writer.Write(value.Size);
            writer.Write((int)value.Style);
            writer.Write((int)value.Unit);
        }

        public void Write(string name, Rectangle value)
        {
            Begin(name, ValueTag.Rectangle);
            writer.Write(value.X);
            writer.Write(value.Y);
            writer.Write(value.Width);
            writer.Write(value.Height);
        }

        public void WriteEnum(string name, ulong value, Type type) { Begin(name, ValueTag.Enum); writer.Write(value); }

        public void WriteArray(string name, Array value, Type type, Type itemType)
        {
            if (value == null) { Begin(name, ValueTag.Null); return; }
            Begin(name, ValueTag.Array);
            writer.Write(value.GetType().GetElementType().AssemblyQualifiedName);
            writer.Write(value.Length);
            foreach (object item in value)
            {
                if (item is Point) { writer.Write(((Point)item).X); writer.Write(((Point)item).Y); }
                else if (item is double) writer.Write((double)item);
                else if (item is byte) writer.Write((byte)item);
                else throw new NotSupportedException("Arrays of " + item.GetType() + " are not supported.");
            }
        }

        public void WriteObject(string name, object value, Type type)
        {
            WriteValue(name, value);
        }

        private void WriteValue(string name, object value)
        {
            if (value == null)
            {
                Begin(name, ValueTag.Null);
            }
            else if (value is IPersistable)
            {
                Begin(name, ValueTag.Object);
                writer.Write(value.GetType().AssemblyQualifiedName);
                ((IPersistable)value).Save(this);
                writer.Write((byte)ValueTag.End);
            }
            else if (value is string || value.GetType().IsPrimitive)
            {
                Begin(name, ValueTag.Primitive);
                writer.Write(value.GetType().FullName);
                writer.Write(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                throw new NotSupportedException(value.GetType() + " is not persistable.");
            }
        }

        public void WriteCollection(string name, IEnumerable value, Type type, Type itemType)
        {
            if (value == null) { Begin(name, ValueTag.Null); return; }
            Begin(name, ValueTag.Collection);
            foreach (object item in value)
                WriteValue(string.Empty, item);
            writer.Write((byte)ValueTag.End);
        }
    }

    public sealed class PersistBinaryRead : IPersistReader
    {
        // A nested block as read from the stream: its type and its records by name.
        private sealed class Node
        {
            public Type Type;
            public Dictionary<string, object> Records;
        }

        private readonly BinaryReader reader;
        private Dictionary<string, object> block;

        public PersistBinaryRead(Stream stream) { reader = new BinaryReader(stream); }

        public PersistStyles Style { get; set; }

        public void Start(object root, string name)
        {
            string header = reader.ReadString();
            if (header != name)
                throw new InvalidDataException("Expected '" + name + "' but found '" + header + "'.");
            block = ReadBlock();
        }

        private Dictionary<string, object> ReadBlock()
        {
            var records = new Dictionary<string, object>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                ValueTag tag = (ValueTag)reader.ReadByte();
                if (tag == ValueTag.End)
                    break;
                string name = reader.ReadString();
                records[name] = ReadValue(tag);
            }
            return records;
        }

        private object ReadValue(ValueTag tag)
        {
            switch (tag)
            {
                case ValueTag.Null: return null;
                case ValueTag.Bool: return reader.ReadBoolean();
                case ValueTag.Int: return reader.ReadInt32();
                case ValueTag.String: return reader.ReadString();
                case ValueTag.Enum: return reader.ReadUInt64();
                case ValueTag.Color:
                    byte kind = reader.ReadByte();
                    int color = reader.ReadInt32();
                    return kind == 1 ? Color.FromKnownColor((KnownColor)color) : kind == 2 ? Color.FromArgb(color) : Color.Empty;
                case ValueTag.Font:
                    return new Font(reader.ReadString(), reader.ReadSingle(), (FontStyle)reader.ReadInt32(), (GraphicsUnit)reader.ReadInt32());
                case ValueTag.Rectangle:
                    return new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                case ValueTag.Array:
                    Type itemType = Type.GetType(reader.ReadString());
                    Array array = Array.CreateInstance(itemType, reader.ReadInt32());
                    for (int i = 0; i < array.Length; i++)
                    {
                        if (itemType == typeof(Point)) array.SetValue(new Point(reader.ReadInt32(), reader.ReadInt32()), i);
                        else if (itemType == typeof(double)) array.SetValue(reader.ReadDouble(), i);
                        else array.SetValue(reader.ReadByte(), i);
                    }
                    return array;
                case ValueTag.Primitive:
                    Type type = Type.GetType(reader.ReadString());
                    return Convert.ChangeType(reader.ReadString(), type, CultureInfo.InvariantCulture);
                case ValueTag.Object:
                    return new Node { Type = Type.GetType(reader.ReadString(), true), Records = ReadBlock() };
                case ValueTag.Collection:
                    var items = new List<object>();
                    for (ValueTag itemTag; (itemTag = (ValueTag)reader.ReadByte()) != ValueTag.End; )
                    {
                        reader.ReadString();
                        items.Add(ReadValue(itemTag));
                    }
                    return items;
                default:
                    throw new InvalidDataException("Unknown record tag " + tag + ".");
            }
        }

        private bool Find<T>(string name, ref T value)
        {
            object record;
            if (block == null || !block.TryGetValue(name, out record))
                return false;
            value = (T)record;
            return true;
        }

        public bool Read(string name, ref bool value) { return Find(name, ref value); }
        public bool Read(string name, ref int value) { return Find(name, ref value); }
        public bool Read(string name, ref string value) { return Find(name, ref value); }
        public bool Read(string name, ref Color value) { return Find(name, ref value); }
        public bool Read(string name, ref Font value) { return Find(name, ref value); }
        public bool Read(string name, ref Rectangle value) { return Find(name, ref value); }

        public ulong ReadEnum(string name, Type type, out bool found)
        {
            ulong value = 0;
            found = Find(name, ref value);
            return value;
        }

        public object ReadArray(string name, Array value, Type type, Type itemType, out bool found)
        {
            found = Find(name, ref value);
            return value;
        }

        public object ReadObject(string name, object value, Type type, out bool found)
        {
            object record = null;
            found = Find(name, ref record);
            return found ? Materialize(record, value) : value;
        }

        // Loads a nested block into the instance passed in, or into a new one of the stored type.
        private object Materialize(object record, object instance)
        {
            Node node = record as Node;
            if (node == null)
                return record;
            object target = instance is IPersistable ? instance : Activator.CreateInstance(node.Type, true);
            Dictionary<string, object> outer = block;
            block = node.Records;
            try
            {
                ((IPersistable)target).Load(this);
            }
            finally
            {
                block = outer;
            }
            return target;
        }

        public object ReadCollection(string name, IList value, Type type, Type itemType, out bool found)
        {
            object record = null;
            found = Find(name, ref record);
            if (!found)
                return value;
            if (record == null)
                return null;
            if (value == null)
                value = (IList)Activator.CreateInstance(type, true);
            value.Clear();
            foreach (object item in (List<object>)record)
                value.Add(Materialize(item, null));
            return value;
        }
    }

    public static class SerializationExtenders
    {
        public static void Write(IPersistWriter writer, string name, Rectangle value) { writer.Write(name, value); }
        public static bool Read(IPersistReader reader, string name, ref Rectangle value) { return reader.Read(name, ref value); }
    }

    // A collection whose items are saved, loaded and tracked with it.
    public class TraceableCollection<T> : Collection<T>, IPersistable, IPropertyManagerContainer
    {
        protected virtual void Save(IPersistWriter writer) { writer.WriteCollection("Items", this, GetType(), typeof(T)); }

        protected virtual void Load(IPersistReader reader)
        {
            bool found;
            reader.ReadCollection("Items", this, GetType(), typeof(T), out found);
        }

        protected virtual void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            isAnyPropertySet = isAnyPropertyDirty = false;
            for (int i = 0; i < Count; i++)
            {
                bool set, dirty;
                ((IPropertyManagerContainer)this[i]).ResolveNestedProperties(savedPropertyManagers, level, index + i, reverseOperations, out set, out dirty);
                isAnyPropertySet |= set;
                isAnyPropertyDirty |= dirty;
            }
        }

        protected virtual void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
        {
            for (int i = 0; i < Count; i++)
                ((IPropertyManagerContainer)this[i]).RestorePropertyManagers(savedPropertyManagers, level, index + i, reverseOperations);
        }

        protected virtual void ResetDirty()
        {
            foreach (T item in this)
                ((IPropertyManagerContainer)item).ResetDirty();
        }

        protected virtual void MakeSetDirty()
        {
            foreach (T item in this)
                ((IPropertyManagerContainer)item).MakeSetDirty();
        }

        void IPersistable.Save(IPersistWriter writer) { Save(writer); }
        void IPersistable.Load(IPersistReader reader) { Load(reader); }

        void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            ResolveNestedProperties(savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
        }

        void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
        {
            RestorePropertyManagers(savedPropertyManagers, level, index, reverseOperations);
        }

        void IPropertyManagerContainer.ResetDirty() { ResetDirty(); }
        void IPropertyManagerContainer.MakeSetDirty() { MakeSetDirty(); }
    }
}
