/*
 * Static integer geometry helpers: a MenuState flag toggle, direction-aware rectangle inflation, a
 * zero-size test, segment clipping and ratio scaling. ClipSegment moves endpoints onto the left,
 * right, top and bottom edges in that order, using the two intersection helpers, which signal "no
 * usable crossing" with Point.Empty.
 */
using System;
using System.Drawing;

namespace DravoTec.WinForms.Annotation
{
	internal class LineClipper
	{
		internal static MenuState SetOrClearFlags(MenuState value, MenuState flags, bool set)
		{
			if (!set)
			{
				return (MenuState)((int)value & ~(int)flags);
			}
			return value | flags;
		}

		internal static void InflateRelative(ref Rectangle rect, int dx, int dy)
		{
			// Negating the amount for an inverted rectangle keeps growth outward: Left 10, Right 6
			// inflated by 2 gives Left 12, Right 4.
			rect.Inflate(rect.Left > rect.Right ? (-dx) : dx, rect.Top > rect.Bottom ? (-dy) : dy);
		}

		internal static bool IsDegenerate(Rectangle rect)
		{
			if (rect.Width != 0)
			{
				return rect.Height == 0;
			}
			return true;
		}

		internal static bool ClipSegment(ref Point start, ref Point end, ref Rectangle rect)
		{
			// Trivial reject when both endpoints lie beyond the same edge.
			if ((start.X < rect.Left && end.X < rect.Left) || (start.X > rect.Right && end.X > rect.Right)
				|| (start.Y < rect.Top && end.Y < rect.Top) || (start.Y > rect.Bottom && end.Y > rect.Bottom))
			{
				return false;
			}

			Point point;

			if (start.X < rect.Left || end.X < rect.Left)
			{
				point = IntersectVertical(ref start, ref end, ref rect, rect.Left);
				if (!point.IsEmpty)
				{
					// The endpoint with the smaller X is the one left of the edge, so it is moved
					// onto the edge.
					if (start.X < end.X)
					{
						start = point;
					}
					else
					{
						end = point;
					}
				}
			}

			if (start.X > rect.Right || end.X > rect.Right)
			{
				point = IntersectVertical(ref start, ref end, ref rect, rect.Right);
				if (!point.IsEmpty)
				{
					if (start.X < end.X)
					{
						end = point;
					}
					else
					{
						start = point;
					}
				}
			}

			if (start.Y < rect.Top || end.Y < rect.Top)
			{
				point = IntersectHorizontal(ref start, ref end, ref rect, rect.Top);
				if (!point.IsEmpty)
				{
					if (start.Y < end.Y)
					{
						start = point;
					}
					else
					{
						end = point;
					}
				}
			}

			if (start.Y > rect.Bottom || end.Y > rect.Bottom)
			{
				point = IntersectHorizontal(ref start, ref end, ref rect, rect.Bottom);
				if (!point.IsEmpty)
				{
					if (start.Y < end.Y)
					{
						end = point;
					}
					else
					{
						start = point;
					}
				}
			}

			// Rectangle.Contains excludes Right and Bottom, so the bounds grow by one to accept
			// points clipped exactly onto those edges.
			Rectangle bounds = Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right + 1, rect.Bottom + 1);
			return bounds.Contains(start) && bounds.Contains(end);
		}

		private static Point IntersectVertical(ref Point start, ref Point end, ref Rectangle rect, int x)
		{
			if (end.X == start.X)
			{
				return Point.Empty;
			}
			// Integer interpolation truncates: start (0,0), end (10,20) and x 5 give y 10.
			int y = start.Y + (end.Y - start.Y) * (x - start.X) / (end.X - start.X);
			if (y > rect.Bottom)
			{
				return Point.Empty;
			}
			if (y < rect.Top)
			{
				return Point.Empty;
			}
			return new Point(x, y);
		}

		private static Point IntersectHorizontal(ref Point start, ref Point end, ref Rectangle rect, int y)
		{
			if (start.Y == end.Y)
			{
				return Point.Empty;
			}
			int x = start.X + (end.X - start.X) * (y - start.Y) / (end.Y - start.Y);
			if (x < rect.Left)
			{
				return Point.Empty;
			}
			if (x > rect.Right)
			{
				return Point.Empty;
			}
			return new Point(x, y);
		}

		internal static void ScaleRectangle(ref Rectangle rect, Point numerator, Point denominator)
		{
			// IsEmpty means both coordinates are zero. Numerator X 3 over denominator X 2 maps X
			// 10, Width 20 to 15, 30.
			if (numerator.IsEmpty || denominator.IsEmpty)
			{
				return;
			}
			rect.X = rect.X * numerator.X / denominator.X;
			rect.Width = rect.Width * numerator.X / denominator.X;
			rect.Y = rect.Y * numerator.Y / denominator.Y;
			rect.Height = rect.Height * numerator.Y / denominator.Y;
		}
	}
}
