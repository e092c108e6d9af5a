// Stand-in for the chart host library: the set and dirty bits that the host keeps per property.
using System;
using System.IO;

namespace SoftwareFX.WinForms.Internal
{
    public interface IPropertyManagerContainer
    {
        void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty);
        void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations);
        void ResetDirty();
        void MakeSetDirty();
    }

    public class PropertyManager
    {
        private readonly bool[] set, dirty;
        private readonly int[] alwaysSaved;

        public PropertyManager(string[] names, int[] alwaysSaved)
        {
            set = new bool[names.Length];
            dirty = new bool[names.Length];
            this.alwaysSaved = alwaysSaved;
        }

        public T Set<T>(T value, int index)
        {
            set[index] = dirty[index] = true;
            return value;
        }

        public T Reset<T>(int index, T defaultValue)
        {
            set[index] = false;
            dirty[index] = true;
            return defaultValue;
        }

        public bool IsSet(int index) { return set[index]; }
        public bool IsAnySet { get { return Array.IndexOf(set, true) >= 0; } }
        public bool IsAnyDirty { get { return Array.IndexOf(dirty, true) >= 0; } }
        public void ResetDirty() { Array.Clear(dirty, 0, dirty.Length); }
        public void MakeSetDirty() { Array.Copy(set, dirty, set.Length); }

        // Set properties and the ones listed as always saved are written.
        public bool ShouldSerialize(IPersistWriter writer, int index)
        {
            return set[index] || Array.IndexOf(alwaysSaved, index) >= 0;
        }

        // Values are read by name: one that was not written is simply not found.
        public bool ShouldSerialize(IPersistReader reader, int index) { return true; }
        public void Save(IPersistWriter writer) { }
        public void Load(IPersistReader reader) { }

        public void SaveState(BinaryWriter writer, int level, int index)
        {
            writer.Write(level);
            writer.Write(index);
            writer.Write(set.Length);
            for (int i = 0; i < set.Length; i++)
            {
                writer.Write(set[i]);
                writer.Write(dirty[i]);
            }
        }

        public void RestoreFromState(BinaryReader reader, int level, int index)
        {
            if (reader.ReadInt32() != level || reader.ReadInt32() != index || reader.ReadInt32() != set.Length)
                throw new InvalidDataException("Property state does not match this property manager.");
            for (int i = 0; i < set.Length; i++)
            {
                set[i] = reader.ReadBoolean();
                dirty[i] = reader.ReadBoolean();
            }
        }

        public class ContainerCollection
        {
            private readonly IPropertyManagerContainer[] containers;

            public ContainerCollection(int count) { containers = new IPropertyManagerContainer[count]; }

            public void Add(IPropertyManagerContainer container, int index) { containers[index] = container; }

            public void ResolveNestedProperties(ref PropertyManager manager, BinaryWriter writer, int level, int index, bool reverseOperations, ref bool isAnyPropertySet, ref bool isAnyPropertyDirty)
            {
                isAnyPropertySet |= manager.IsAnySet;
                isAnyPropertyDirty |= manager.IsAnyDirty;
                for (int i = 0; i < containers.Length; i++)
                {
                    if (containers[i] == null)
                        continue;
                    bool childSet, childDirty;
                    containers[i].ResolveNestedProperties(writer, level, index + i, reverseOperations, out childSet, out childDirty);
                    isAnyPropertySet |= childSet;
                    isAnyPropertyDirty |= childDirty;
                }
            }

            public void RestorePropertyManagers(ref PropertyManager manager, BinaryReader reader, int level, int index, bool reverseOperations)
            {
                for (int i = 0; i < containers.Length; i++)
                    if (containers[i] != null)
                        containers[i].RestorePropertyManagers(reader, level, index + i, reverseOperations);
            }

            public void ResetDirty(ref PropertyManager manager)
            {
                manager.ResetDirty();
                foreach (IPropertyManagerContainer container in containers)
                    if (container != null)
                        container.ResetDirty();
            }

            public void MakeSetDirty(ref PropertyManager manager)
            {
                manager.MakeSetDirty();
                foreach (IPropertyManagerContainer container in containers)
                    if (container != null)
                        container.MakeSetDirty();
            }
        }
    }
}
