namespace Dalrolin.Data
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Dalrolin.Core;
    using UnityEngine;

    /// <summary>
    /// An axis-aligned box on the plan of the world model: X/Y is the south-west corner, Width runs
    /// east along X, Length north along Y, Height is kept for the rendering of the box. Whole units
    /// are grid cells; a box covers the cells [X1, X2) by [Y1, Y2).
    /// </summary>
    [Serializable]
    public class BoxSpatial
    {
        public enum Directions
        {
            NORTH,
            EAST,
            SOUTH,
            WEST
        }

        /// <summary>
        /// Where one box lies against another that it shares an edge with.
        /// </summary>
        public enum Adjacencies
        {
            NONE,
            IS_NORTH_OF,
            IS_EAST_OF,
            IS_SOUTH_OF,
            IS_WEST_OF
        }

        public float X;
        public float Y;
        public float Width;
        public float Length;
        public float Height;

        public BoxSpatial()
        {
        }

        public BoxSpatial(Vector3 position, Vector3 dimensions)
        {
            Set(position, dimensions);
        }

        /// <summary>
        /// The box's floor plan: X and Y as the position, Width and Length as the size.
        /// </summary>
        public static explicit operator Rect(BoxSpatial box)
        {
            return new Rect(box.X, box.Y, box.Width, box.Length);
        }

        /// <summary>
        /// Setting an edge moves only that edge: the opposite edge stays where it is.
        /// </summary>
        public float X1
        {
            get { return X; }
            set { Width += X - value; X = value; }
        }

        public float X2
        {
            get { return X + Width; }
            set { Width = value - X; }
        }

        public float Y1
        {
            get { return Y; }
            set { Length += Y - value; Y = value; }
        }

        public float Y2
        {
            get { return Y + Length; }
            set { Length = value - Y; }
        }

        public float Area
        {
            get { return Width * Length; }
        }

        /// <summary>
        /// The position's z is not kept: boxes lie on the plan.
        /// </summary>
        public void Set(Vector3 position, Vector3 dimensions)
        {
            X = position.x;
            Y = position.y;
            Width = dimensions.x;
            Length = dimensions.y;
            Height = dimensions.z;
        }

        public Vector2 GetCentre()
        {
            return new Vector2(X + Width * 0.5f, Y + Length * 0.5f);
        }

        public float LargestDimension()
        {
            return Mathf.Max(Width, Length);
        }

        /// <summary>
        /// Turns the box a quarter about its south-west corner: width and length swap.
        /// </summary>
        public void Rotate()
        {
            float width = Width;
            Width = Length;
            Length = width;
        }

        public bool PointInside(int x, int y)
        {
            return x >= X1 && x < X2 && y >= Y1 && y < Y2;
        }

        public bool PointInside(Point point)
        {
            return PointInside(point.X, point.Y);
        }

        /// <summary>
        /// Distance between the centres.
        /// </summary>
        public float DistanceTo(BoxSpatial other)
        {
            return Vector2.Distance(GetCentre(), other.GetCentre());
        }

        /// <summary>
        /// True when the boxes overlap by some area (touching edges do not count).
        /// </summary>
        public bool IntersectsWith(BoxSpatial other)
        {
            return X1 < other.X2 && other.X1 < X2 && Y1 < other.Y2 && other.Y1 < Y2;
        }

        /// <summary>
        /// True when this box lies wholly within the other (shared edges allowed).
        /// </summary>
        public bool Inside(BoxSpatial other)
        {
            return X1 >= other.X1 && X2 <= other.X2 && Y1 >= other.Y1 && Y2 <= other.Y2;
        }

        /// <summary>
        /// True when the boxes share a stretch of edge of some length; boxes meeting only at a
        /// corner, or overlapping, are not adjacent.
        /// </summary>
        public bool AdjacentTo(BoxSpatial other)
        {
            return GetAdjacency(this, other) != Adjacencies.NONE;
        }

        public Adjacencies GetAdjacency(BoxSpatial other)
        {
            return GetAdjacency(this, other);
        }

        /// <summary>
        /// Where <paramref name="a"/> lies against <paramref name="b"/>: IS_NORTH_OF when a's
        /// south edge lies on b's north edge, and so on.
        /// </summary>
        public static Adjacencies GetAdjacency(BoxSpatial a, BoxSpatial b)
        {
            bool overlapX = Mathf.Min(a.X2, b.X2) > Mathf.Max(a.X1, b.X1);
            bool overlapY = Mathf.Min(a.Y2, b.Y2) > Mathf.Max(a.Y1, b.Y1);
            if (overlapX && a.Y1 == b.Y2)
            {
                return Adjacencies.IS_NORTH_OF;
            }
            if (overlapX && a.Y2 == b.Y1)
            {
                return Adjacencies.IS_SOUTH_OF;
            }
            if (overlapY && a.X1 == b.X2)
            {
                return Adjacencies.IS_EAST_OF;
            }
            if (overlapY && a.X2 == b.X1)
            {
                return Adjacencies.IS_WEST_OF;
            }
            return Adjacencies.NONE;
        }

        public static Directions OppositeDirection(Directions direction)
        {
            switch (direction)
            {
                case Directions.NORTH:
                    return Directions.SOUTH;
                case Directions.SOUTH:
                    return Directions.NORTH;
                case Directions.EAST:
                    return Directions.WEST;
                default:
                    return Directions.EAST;
            }
        }

        /// <summary>
        /// How many of the box's four sides other boxes close off (the box itself is skipped). For
        /// a box growing along one axis (<paramref name="horizontal"/>: along X) its two flanks,
        /// the sides running along that axis, count only when covered along their whole length;
        /// its two ends count when any box touches them.
        /// </summary>
        public static int EnclosedSides(BoxSpatial box, IEnumerable<BoxSpatial> others, bool horizontal)
        {
            // Covered length of each side, indexed by Directions.
            float[] covered = new float[4];
            bool[] touched = new bool[4];
            foreach (BoxSpatial other in others)
            {
                if (ReferenceEquals(other, box))
                {
                    continue;
                }
                Directions side;
                float overlap;
                switch (GetAdjacency(other, box))
                {
                    case Adjacencies.IS_NORTH_OF:
                        side = Directions.NORTH;
                        overlap = Mathf.Min(box.X2, other.X2) - Mathf.Max(box.X1, other.X1);
                        break;
                    case Adjacencies.IS_SOUTH_OF:
                        side = Directions.SOUTH;
                        overlap = Mathf.Min(box.X2, other.X2) - Mathf.Max(box.X1, other.X1);
                        break;
                    case Adjacencies.IS_EAST_OF:
                        side = Directions.EAST;
                        overlap = Mathf.Min(box.Y2, other.Y2) - Mathf.Max(box.Y1, other.Y1);
                        break;
                    case Adjacencies.IS_WEST_OF:
                        side = Directions.WEST;
                        overlap = Mathf.Min(box.Y2, other.Y2) - Mathf.Max(box.Y1, other.Y1);
                        break;
                    default:
                        continue;
                }
                touched[(int)side] = true;
                covered[(int)side] += overlap;
            }

            int enclosed = 0;
            for (int i = 0; i < 4; i++)
            {
                Directions side = (Directions)i;
                bool flank = horizontal ? (side == Directions.NORTH || side == Directions.SOUTH) : (side == Directions.EAST || side == Directions.WEST);
                float sideLength = (side == Directions.NORTH || side == Directions.SOUTH) ? box.Width : box.Length;
                if (flank ? covered[i] >= sideLength : touched[i])
                {
                    enclosed++;
                }
            }
            return enclosed;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}, {1}] to [{2}, {3}]", X1, Y1, X2, Y2);
        }
    }
}
