/*
 * Keeps a polygon annotation as a growable array of integer points plus a closed flag, and maps
 * the editor's hit-test, drag, resize, rotate and flip calls onto those points. While the polygon
 * is being created, HitTestOffset appends a vertex on each call and ResizeBy drags the newest one.
 * When that drag commits, the trailing vertex is dropped. Later, HitTestHandles picks one vertex
 * for ResizeBy to move, and CalcBounds or RecalcBounds rebuilds ObjectRect from the vertex
 * extremes. The Vertices and Closed values go through a PropertyManager, which tracks set and
 * dirty state and decides what Save writes and Load reads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using SoftwareFX.WinForms.Internal;
namespace DravoTec.WinForms.Annotation
{
    /// <summary>
    /// Defines an AnnotationPolygon class.
    /// </summary>
    public sealed class AnnotationPolygon : AnnotationObject, IPropertyManagerContainer
    {
        /// <summary>
        /// Positions of each property in propertyNames; the static constructor lists the names in
        /// the same order, so the two must change together.
        /// </summary>
        private static class Indexes
        {
            public const int VerticesIndex = 0;
            public const int ClosedIndex = 1;
        }
        /// <summary>
        /// Side length of the square vertex handle; the handle starts 2 pixels up and left of the
        /// vertex, so a vertex at (10,10) gets a handle covering x and y 8 through 11.
        /// </summary>
        private const int symbolSize = 4;
        /// <summary>
        /// Hit code that HitTestHandles returns when a vertex handle is under the pointer.
        /// </summary>
        private const HitFlag vertexHandleHit = (HitFlag)2630;
        /// <summary>
        /// Vertex that ResizeBy moves; -1 until HitTestHandles or HitTestOffset chooses one, and
        /// ResizeBy does nothing while it is negative.
        /// </summary>
        private int vertexIndex;
        /// <summary>
        /// Number of vertices in use; the array can hold more slots than this after SetVertex grows
        /// it, so loops use this count rather than the array length.
        /// </summary>
        private int vertexCount;
        /// <summary>
        /// Position of the chosen vertex when the drag started; ResizeBy restarts from it on every
        /// call and adds the total dx and dy.
        /// </summary>
        private Point movingPoint;
        /// <summary>
        /// True while the polygon is being created; it hides handles and the closed fill, and tells
        /// ResizeBy to drop the trailing vertex on commit.
        /// </summary>
        private bool isMoving;
        /// <summary>
        /// Allocated length of vertices, kept separately from vertexCount so SetVertex can tell
        /// when the array must grow.
        /// </summary>
        private int vertexArraySize;
        /// <summary>
        /// True during an uncommitted ResizeBy drag, so HitTestHandles ignores handles until the
        /// drag commits.
        /// </summary>
        private bool firstMove;
        private bool closed;
        private Point[] vertices;
        /// <summary>
        /// Copy of the vertices taken just before proportional scaling, put back by
        /// ApplyPendingRect.
        /// </summary>
        private Point[] savedVertices;
        private static readonly string[] propertyNames;
        /// <summary>
        /// Tracks set and dirty state for each entry of propertyNames; the static constructor fills
        /// propertyNames before any instance, and so this initializer, exists.
        /// </summary>
        private PropertyManager propertyManager = new PropertyManager(propertyNames, new int[1]);
        /// <summary>
        /// Defines the constructor.
        /// </summary>
        public AnnotationPolygon()
        {
            vertexIndex = -1;
            vertexCount = 0;
            vertexArraySize = 0;
            vertices = null;
            // Closed starts as true, matching the DefaultValue attribute and ResetClosed.
            closed = true;
        }

        /// <summary>
        /// Defines the constructor.
        /// </summary>
        /// <param name="points">Points of polygon object.</param>
        public AnnotationPolygon(Point[] points) : this()
        {
            // Goes through the Vertices setter, which copies the array and computes bounds, so
            // later changes to points do not reach the polygon.
            Vertices = points;
        }
        private void OnLoaded(IPersistReader reader)
        {
            // A loaded polygon is complete, so creation mode is cleared.
            isMoving = false;
        }
        /// <summary>
        /// Defines class of this annotation object.
        /// </summary>
        protected override string Class
        {
            get
            {
                return "AnnotationPolygon";
            }
        }
        internal override HitFlag HitTestHandles(Point p)
        {
            if (!VisibleFlag || !selected)
            {
                return HitFlag.NoHit;
            }
            if (!AllowModify)
            {
                return HitFlag.NoHit;
            }
            // Handles are not offered while the polygon is being created or a vertex drag is still
            // uncommitted.
            if (isMoving || firstMove)
            {
                return HitFlag.NoHit;
            }
            for (int vertex = 0; vertex < vertexCount; vertex++)
            {
                Rectangle hitArea = new Rectangle(vertices[vertex].X - 2, vertices[vertex].Y - 2, symbolSize, symbolSize);
                if (hitArea.Contains(p))
                {
                    // Remembers which vertex was hit and where it started, so the following
                    // ResizeBy calls move that vertex from its origin.
                    vertexIndex = vertex;
                    movingPoint = vertices[vertex];
                    return vertexHandleHit;
                }
            }
            return HitFlag.NoHit;
        }
        internal override void PaintSelection(IGraphicsEx pge)
        {
            // No handles are drawn while the polygon is still being created.
            if (isMoving)
            {
                return;
            }
            for (int vertex = 0; vertex < vertexCount; vertex++)
            {
                Rectangle handle = new Rectangle(vertices[vertex].X - 2, vertices[vertex].Y - 2, symbolSize, symbolSize);
                pge.PaintRectangle(Brushes.Black, null, handle);
            }
        }
        internal override void MoveByCommit(int dx, int dy, bool commit, bool reAttach)
        {
            Rectangle current = ObjectRect;
            Rectangle stored = StoredRect;
            // ObjectRect may already be shifted from StoredRect; that shift is taken off dx and
            // dy, so if ObjectRect is 3 right of StoredRect and dx is 5, the vertices move 2.
            int offsetX = current.Left - stored.Left;
            int offsetY = current.Top - stored.Top;
            if (vertices != null)
            {
                for (int index = 0; index < vertexCount; index++)
                {
                    vertices[index].X += dx - offsetX;
                    vertices[index].Y += dy - offsetY;
                }
            }
            // The base call still receives the original dx and dy.
            base.MoveByCommit(dx, dy, commit, reAttach);
        }
        internal override HitFlag HitTestOffset(int x, int y)
        {
            movingPoint.X = x;
            movingPoint.Y = y;
            // Appends a vertex at the given point. On the first call a second copy is added at the
            // same spot, giving a fixed first vertex plus a trailing one to drag: the first call
            // leaves vertexCount at 2, and each later call adds one.
            SetVertex(vertexCount, x, y);
            if (vertexCount == 1)
            {
                SetVertex(vertexCount, x, y);
            }
            // The newest vertex becomes the one ResizeBy drags.
            vertexIndex = vertexCount - 1;
            RecalcBounds();
            return HitFlag.Capture;
        }
        internal override void ResizeBy(int dx, int dy, bool commit, HitFlag handle, bool reAttach)
        {
            if (vertexCount == 0)
            {
                // A ResizeBy call with no vertices yet marks the start of creation.
                isMoving = true;
            }
            if (vertexIndex < 0)
            {
                return;
            }
            // Stays true until a committing call, which keeps HitTestHandles from offering handles
            // mid-drag.
            firstMove = !commit;
            // Restarting from the drag origin makes dx and dy totals from the start of the drag,
            // not increments.
            vertices[vertexIndex] = movingPoint;
            // Both vertical flags add dy in the same way, and both horizontal flags add dx; a
            // handle with no size flag leaves the vertex at its origin.
            if ((handle & HitFlag.SizeUp) == HitFlag.SizeUp)
            {
                vertices[vertexIndex].Y += dy;
            }
            else if ((handle & HitFlag.SizeDown) == HitFlag.SizeDown)
            {
                vertices[vertexIndex].Y += dy;
            }
            if ((handle & HitFlag.SizeLeft) == HitFlag.SizeLeft)
            {
                vertices[vertexIndex].X += dx;
            }
            else if ((handle & HitFlag.SizeRight) == HitFlag.SizeRight)
            {
                vertices[vertexIndex].X += dx;
            }
            if (!commit)
            {
                return;
            }
            // After creation the trailing vertex is dropped and the array is trimmed to its exact
            // size; for example, vertexCount 4 becomes 3 in an array of length 3.
            if (isMoving)
            {
                isMoving = false;
                vertexCount--;
                vertexArraySize = vertexCount;
                Point[] array = new Point[vertexArraySize];
                Array.Copy(vertices, 0, array, 0, vertexCount);
                vertices = array;
            }
            // Bounds are rebuilt from the vertices only on commit; while the drag is uncommitted,
            // ObjectRect keeps its old value.
            CalcBounds();
            CommitBounds(reAttach);
        }
        internal override void RotateAroundPoint(bool clockwise, Point center)
        {
            // Point.IsEmpty is true for (0,0), so a center at the origin is replaced by the center
            // of ObjectRect, rounded up: Left 10 and Right 21 give 16.
            if (center.IsEmpty)
            {
                Rectangle bounds = ObjectRect;
                center.X = (bounds.Left + bounds.Right + 1) / 2;
                center.Y = (bounds.Top + bounds.Bottom + 1) / 2;
            }
            for (int index = 0; index < vertexCount; index++)
            {
                Point vertex = vertices[index];
                int offsetX = vertex.X - center.X;
                int offsetY = vertex.Y - center.Y;
                // Turns each vertex a quarter turn about the center: with center (10,10),
                // clockwise takes (13,10) to (10,13), and counter-clockwise takes it to (10,7).
                vertices[index].X = center.X + (clockwise ? -offsetY : offsetY);
                vertices[index].Y = center.Y - (clockwise ? -offsetX : offsetX);
            }
            CommitAttachedBounds();
        }
        internal override void FlipInPlane(bool horizontal, int position)
        {
            base.FlipInPlane(horizontal, position);
            Point center = Point.Empty;
            // A negative position mirrors about the center of ObjectRect; otherwise the same
            // position serves as the mirror line for either axis.
            if (position < 0)
            {
                Rectangle bounds = ObjectRect;
                center.X = (bounds.Left + bounds.Right + 1) / 2;
                center.Y = (bounds.Top + bounds.Bottom + 1) / 2;
            }
            else
            {
                center.X = position;
                center.Y = position;
            }
            for (int index = 0; index < vertexCount; index++)
            {
                if (horizontal)
                {
                    // Horizontal mirrors Y about center.Y, so with center.Y 50 a vertex at Y 30
                    // moves to 70; otherwise X is mirrored the same way.
                    vertices[index].Y = center.Y - (vertices[index].Y - center.Y);
                }
                else
                {
                    vertices[index].X = center.X - (vertices[index].X - center.X);
                }
            }
        }
        /// <summary>
        /// Paints the polygon, or its open outline while it is being drawn.
        /// </summary>
        protected override void IntPaint(IGraphicsEx gx, Brush brush, Pen pen, bool hitTest, Rectangle r)
        {
            // With one vertex or none there is nothing to draw.
            if (vertexCount <= 1)
            {
                return;
            }
            // The filled shape is drawn only for a finished, closed polygon with at least three
            // vertices.
            if (!isMoving && closed && vertexCount > 2)
            {
                gx.PaintPolygon(brush, pen, vertices);
                return;
            }
            // Otherwise an open polyline runs through the vertices in use, without the closing
            // edge.
            int lastVertex = vertexCount - 1;
            for (int vertex = 0; vertex < lastVertex; vertex++)
            {
                gx.DrawLine(pen, vertices[vertex].X, vertices[vertex].Y, vertices[vertex + 1].X, vertices[vertex + 1].Y);
            }
        }
        internal override void DrawDragFeedback(IGraphicsEx pge)
        {
            // Draws the same polyline as IntPaint in black as drag feedback, adding the closing
            // edge for a finished closed polygon.
            int lastVertex = vertexCount - 1;
            for (int index = 0; index < lastVertex; index++)
            {
                Point start = vertices[index];
                Point end = vertices[index + 1];
                pge.DrawLine(Pens.Black, start.X, start.Y, end.X, end.Y);
            }
            if (closed && vertexCount > 2 && !isMoving)
            {
                Point last = vertices[lastVertex];
                Point first = vertices[0];
                pge.DrawLine(Pens.Black, last.X, last.Y, first.X, first.Y);
            }
            InvalidateWindow();
        }
        internal override bool ResizeProportionally(Point newSize, Point oldSize)
        {
            // Bounds are captured before the base call, so an attached polygon can be shifted by
            // however far that call moved ObjectRect.
            Rectangle oldBounds = ObjectRect;
            bool result = base.ResizeProportionally(newSize, oldSize);
            if (vertices == null)
            {
                return result;
            }
            if (result)
            {
                // The unscaled vertices are saved for ApplyPendingRect before they are scaled.
                savedVertices = new Point[vertices.Length];
                vertices.CopyTo(savedVertices, 0);
                for (int index = 0; index < vertexCount; index++)
                {
                    // Integer scaling multiplies before dividing and truncates: X 30 with
                    // newSize.X 200 and oldSize.X 100 becomes 60, and X 5 at 3 over 2 becomes 7. A
                    // zero oldSize component throws DivideByZeroException.
                    vertices[index].X = vertices[index].X * newSize.X / oldSize.X;
                    vertices[index].Y = vertices[index].Y * newSize.Y / oldSize.Y;
                }
            }
            else if (IsAttached)
            {
                for (int index = 0; index < vertexCount; index++)
                {
                    // Translates each vertex by the shift between the old and new ObjectRect,
                    // without scaling.
                    vertices[index].X = vertices[index].X - oldBounds.X + ObjectRect.X;
                    vertices[index].Y = vertices[index].Y - oldBounds.Y + ObjectRect.Y;
                }
            }
            return result;
        }
        internal override void ApplyPendingRect()
        {
            // After a proportional resize, the base applies the pending rectangle and the vertices
            // are replaced by the copy saved before scaling. Otherwise, the vertices move through
            // MoveByCommit by the offset from NormalizedRect to PendingRect.
            if (savedVertices != null)
            {
                base.ApplyPendingRect();
                vertices = savedVertices;
            }
            else
            {
                Rectangle pending = PendingRect;
                Rectangle normalized = NormalizedRect;
                MoveByCommit(pending.X - normalized.X, pending.Y - normalized.Y, true, false);
            }
            // Clearing the copy sends the next call down the move path, unless another
            // proportional resize saves vertices first.
            savedVertices = null;
        }
        /// <summary>
        /// Writes one vertex, raising vertexCount to index+1 when index is past the end; skipped
        /// indexes keep whatever the array already held.
        /// </summary>
        internal void SetVertex(int index, int x, int y)
        {
            if (index >= vertexCount)
            {
                vertexCount = index + 1;
                if (vertexCount > vertexArraySize)
                {
                    int oldSize = vertexArraySize;
                    // Capacity grows to the next multiple of 4: a count of 5 gives 8, and a count
                    // of 8 stays 8.
                    vertexArraySize = (vertexCount + 4 - 1) / 4 * 4;
                    if (vertices == null)
                    {
                        vertices = new Point[vertexArraySize];
                    }
                    else
                    {
                        Point[] array = new Point[vertexArraySize];
                        // Only the old capacity is copied; the new slots start at (0,0).
                        Array.Copy(vertices, 0, array, 0, oldSize);
                        vertices = array;
                    }
                }
            }
            if (vertices != null)
            {
                vertices[index].X = x;
                vertices[index].Y = y;
            }
        }
        private void CalcBounds()
        {
            // With no vertices, ObjectRect is left unchanged.
            if (vertexCount == 0)
            {
                return;
            }
            int left = vertices[0].X;
            int right = left;
            int top = vertices[0].Y;
            int bottom = top;
            for (int i = 1; i < vertexCount; i++)
            {
                left = Math.Min(left, vertices[i].X);
                right = Math.Max(right, vertices[i].X);
                top = Math.Min(top, vertices[i].Y);
                bottom = Math.Max(bottom, vertices[i].Y);
            }
            // FromLTRB sets the width to right minus left, so vertices at x 10 and 30 give a width
            // of 20.
            ObjectRect = Rectangle.FromLTRB(left, top, right, bottom);
        }
        /// <summary>
        /// <para> Gets the number of vertices of this AnnotationPolygon. </para>
        /// </summary>
        public int NumVertex
        {
            get
            {
                return vertexCount;
            }
        }
        /// <summary>
        /// <para> Gets or sets the vertices of this AnnotationPolygon. </para>
        /// </summary>
        public Point[] Vertices
        {
            get
            {
                // Returns the internal array itself, which can be longer than NumVertex after
                // SetVertex grows it; edits made through it need RecalcBounds.
                return vertices;
            }
            set
            {
                if (value == null)
                {
                    // Null clears the polygon: no vertices and no capacity.
                    vertices = propertyManager.Set<Point[]>(null, Indexes.VerticesIndex);
                    vertexCount = 0;
                    vertexArraySize = 0;
                    return;
                }
                // The caller's array is copied, and both count and capacity become its length.
                vertices = propertyManager.Set<Point[]>(new Point[value.Length], Indexes.VerticesIndex);
                value.CopyTo(vertices, 0);
                vertexCount = vertices.Length;
                vertexArraySize = vertexCount;
                RecalcBounds();
            }
        }
        /// <summary>
        /// Call this method to recalc bounds of the polygon object after manual changing of the vertice coordinates. Normally you don't need to worry about it.
        /// </summary>
        public void RecalcBounds()
        {
            // ObjectRect is rebuilt from the vertices before CommitAttachedBounds runs.
            CalcBounds();
            CommitAttachedBounds();
        }
        /// <summary>
        /// <para> Gets or sets a value indicating whether this AnnotationPolygon is closed. </para>
        /// </summary>
        [DefaultValue(true)]
        public bool Closed
        {
            get
            {
                return this.closed;
            }
            set
            {
                // Setting through the property manager marks Closed as set, which Save and
                // ShouldSerializeClosed consult.
                this.closed = propertyManager.Set<bool>(value, Indexes.ClosedIndex);
            }
        }
        /// <summary>
        /// Saves the property managers and reports whether any property is set or dirty.
        /// </summary>
        /// <param name="savedPropertyManagers"></param>
        /// <param name="level"></param>
        /// <param name="index"></param>
        /// <param name="reverseOperations"></param>
        /// <param name="isAnyPropertySet"></param>
        /// <param name="isAnyPropertyDirty"></param>
        [CLSCompliant(false)]
        protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            // This object's state is written at the given level and index, then the base writes at
            // level+1 with index 0; RestorePropertyManagers reads in the same order.
            propertyManager.SaveState(savedPropertyManagers, level, index);
            base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
            // The flags reported by the base are widened by this object's own set and dirty state.
            isAnyPropertySet |= propertyManager.IsAnySet;
            isAnyPropertyDirty |= propertyManager.IsAnyDirty;
        }
        /// <summary>
        /// Restores the property managers and their changed properties from a stream.
        /// </summary>
        /// <param name="savedPropertyManagers"></param>
        /// <param name="level"></param>
        /// <param name="index"></param>
        /// <param name="reverseOperations"></param>
        [CLSCompliant(false)]
        protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
        {
            // Mirrors ResolveNestedProperties: this object's state first, then the base at the
            // next level.
            propertyManager.RestoreFromState(savedPropertyManagers, level, index);
            base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
        }
        /// <summary>
        /// Resets IsDirty flag on a property manager and all nested ones of this property manager.
        /// </summary>
        protected override void ResetDirty()
        {
            base.ResetDirty();
            propertyManager.ResetDirty();
        }
        /// <summary>
        /// Sets IsDirty flag on a property manager and all nested ones of this property manager.
        /// </summary>
        protected override void MakeSetDirty()
        {
            base.MakeSetDirty();
            propertyManager.MakeSetDirty();
        }
        /// <summary>
        /// Saves annotation object to container.
        /// </summary>
        /// <param name="writer"></param>
        [CLSCompliant(false)]
        protected override void Save(IPersistWriter writer)
        {
            base.Save(writer);
            propertyManager.Save(writer);
            // Vertices are written on every save, while Closed is written only when the manager
            // says it should be.
            writer.WriteArray("Vertices", Vertices, typeof(Point[]), null);
            if (propertyManager.ShouldSerialize(writer, Indexes.ClosedIndex))
            {
                writer.Write("Closed", this.closed);
            }
        }
        /// <summary>
        /// Loads annotation object from container.
        /// </summary>
        /// <param name="reader"></param>
        [CLSCompliant(false)]
        protected override void Load(IPersistReader reader)
        {
            base.Load(reader);
            propertyManager.Load(reader);
            // Without the Node style, values missing from the reader are reset: vertices are
            // cleared and Closed returns to true.
            bool resetMissing = (reader.Style & PersistStyles.Node) == 0;
            bool found = false;
            if (this.propertyManager.ShouldSerialize(reader, Indexes.VerticesIndex))
            {
                Point[] value = (Point[])reader.ReadArray("Vertices", null, typeof(Point[]), null, out found);
                if (found)
                {
                    // Uses the setter, so the loaded array is copied and the bounds are
                    // recalculated.
                    Vertices = value;
                }
            }
            if (resetMissing && !found)
            {
                Vertices = null;
            }
            // found is cleared so a Vertices entry that was found does not hide a missing Closed.
            found = false;
            if (this.propertyManager.ShouldSerialize(reader, Indexes.ClosedIndex))
            {
                bool newClosed = false;
                found = reader.Read("Closed", ref newClosed);
                if (found)
                {
                    // Stored through the same property-manager call the Closed setter uses.
                    this.closed = this.propertyManager.Set<bool>(newClosed, Indexes.ClosedIndex);
                }
            }
            if (resetMissing && !found)
            {
                ResetClosed();
            }
            OnLoaded(reader);
        }
        private bool ShouldSerializeClosed()
        {
            // True only after Closed has been set through the property manager; the name follows
            // the ShouldSerialize pattern paired with ResetClosed.
            return propertyManager.IsSet(Indexes.ClosedIndex);
        }
        /// <summary>
        /// Define a ResetClosed method to support the default value.
        /// Visual Studio checks if ResetXXX method is present and provides "reset" context menu item inside Property Grid;
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetClosed()
        {
            // Resets the entry with true as the default and stores the value the manager returns.
            closed = propertyManager.Reset<bool>(Indexes.ClosedIndex, true);
        }

        /// <summary>
        /// A static constructor runs before the first instance is created, so every propertyManager
        /// receives the filled name list.
        /// </summary>
        static AnnotationPolygon()
        {
            propertyNames = new string[]
            {
                "Vertices",
                "Closed"
            };
        }
    }
}
