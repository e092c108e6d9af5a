// Stand-in for the chart host library: chart elements that extensions refer to.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using SoftwareFX.WinForms.Internal;

namespace DravoTec.WinForms
{
    public abstract class Axis : IPersistable, IPropertyManagerContainer
    {
        public double Min { get; set; }
        public double Max { get; set; }

        void IPersistable.Save(IPersistWriter writer)
        {
            writer.WriteObject("Min", Min, typeof(double));
            writer.WriteObject("Max", Max, typeof(double));
        }

        void IPersistable.Load(IPersistReader reader)
        {
            bool found;
            Min = (double)reader.ReadObject("Min", Min, typeof(double), out found);
            Max = (double)reader.ReadObject("Max", Max, typeof(double), out found);
        }

        void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            isAnyPropertySet = isAnyPropertyDirty = false;
        }

        void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations) { }
        void IPropertyManagerContainer.ResetDirty() { }
        void IPropertyManagerContainer.MakeSetDirty() { }
    }

    public class AxisX : Axis { }

    public class AxisY : Axis { }

    public struct DataUnit
    {
        private readonly double value;

        private DataUnit(double value) { this.value = value; }

        public static explicit operator double(DataUnit unit) { return unit.value; }
        public static explicit operator DataUnit(double value) { return new DataUnit(value); }
    }
}

namespace DravoTec.WinForms.Internal
{
    public enum HitType
    {
        None = 0,
        Chart = 1,
        Extension = 14
    }

    public enum AttachOperation
    {
        PixelsToValues = 0,
        ValuesToPixels = 1
    }

    public interface IHitTestElement
    {
        HitType HitType { get; }
        object Context { get; }
    }
}

namespace SoftwareFX.WinForms.Internal
{
    public enum ElementColor
    {
        Background,
        Foreground,
        Text,
        Border
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class HiddenAPIAttribute : Attribute { }

    public interface ILink { }

    public interface ILinkHost { }

    public interface IHotSpot
    {
        string ID { get; }
        ILink Link { get; }
        string Title { get; }
    }

    public sealed class SerializableArrowCap : IPersistable
    {
        public AdjustableArrowCap fc;

        private SerializableArrowCap() : this(new AdjustableArrowCap(5, 5, true)) { }

        public SerializableArrowCap(AdjustableArrowCap cap) { fc = cap; }

        void IPersistable.Save(IPersistWriter writer)
        {
            writer.WriteObject("Width", fc.Width, typeof(float));
            writer.WriteObject("Height", fc.Height, typeof(float));
            writer.Write("Filled", fc.Filled);
        }

        void IPersistable.Load(IPersistReader reader)
        {
            bool found, filled = fc.Filled;
            float width = (float)reader.ReadObject("Width", fc.Width, typeof(float), out found);
            float height = (float)reader.ReadObject("Height", fc.Height, typeof(float), out found);
            reader.Read("Filled", ref filled);
            fc = new AdjustableArrowCap(width, height, filled);
        }
    }
}

namespace SoftwareFX.WinForms
{
    public class Line : IPersistable, IPropertyManagerContainer
    {
        private Line() : this(ElementColor.Foreground) { }

        public Line(ElementColor element)
        {
            Width = 1;
        }

        public Color Color { get; set; }
        public int Width { get; set; }
        public DashStyle Style { get; set; }

        public Pen CreatePen(Color defaultColor)
        {
            return new Pen(Color.IsEmpty ? defaultColor : Color, Width) { DashStyle = Style };
        }

        void IPersistable.Save(IPersistWriter writer)
        {
            writer.Write("Color", Color);
            writer.Write("Width", Width);
            writer.WriteEnum("Style", (ulong)Style, typeof(DashStyle));
        }

        void IPersistable.Load(IPersistReader reader)
        {
            Color color = Color;
            int width = Width;
            bool found;
            if (reader.Read("Color", ref color)) Color = color;
            if (reader.Read("Width", ref width)) Width = width;
            ulong style = reader.ReadEnum("Style", typeof(DashStyle), out found);
            if (found) Style = (DashStyle)style;
        }

        void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            isAnyPropertySet = isAnyPropertyDirty = false;
        }

        void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations) { }
        void IPropertyManagerContainer.ResetDirty() { }
        void IPropertyManagerContainer.MakeSetDirty() { }
    }

    public class Link : ILink
    {
        public IHotSpot HotSpot { get; private set; }
        public ILinkHost Host { get; private set; }

        public void Init(IHotSpot hotSpot, ILinkHost host)
        {
            HotSpot = hotSpot;
            Host = host;
        }
    }
}
