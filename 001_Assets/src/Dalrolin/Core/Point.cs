/*
 * A whole-number grid cell with value equality and explicit conversions to and from Unity's
 * Vector2. Float coordinates are truncated, so a vector maps to the cell given by its integer
 * parts. Distance converts both points back to Vector2, so it is a straight-line float distance
 * rather than a step count.
 */
namespace Dalrolin.Core
{
    using System;
    using UnityEngine;

    /// <summary>
    /// A whole-number grid position.
    /// </summary>
    public struct Point : IEquatable<Point>
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Takes whole cells: fractions are dropped, as an int cast does.
        /// </summary>
        public Point(float x, float y)
        {
            // Casting truncates toward zero, so (2.7, -0.5) gives (2, 0), not (2, -1).
            X = (int)x;
            Y = (int)y;
        }

        public static float Distance(Point a, Point b)
        {
            // For example, (0, 0) to (3, 4) gives 5.
            return Vector2.Distance((Vector2)a, (Vector2)b);
        }

        public static explicit operator Point(Vector2 v)
        {
            return new Point(v.x, v.y);
        }

        public static explicit operator Vector2(Point p)
        {
            return new Vector2(p.X, p.Y);
        }

        public Vector3 ToVector3()
        {
            return new Vector3(X, Y, 0f);
        }

        public bool Equals(Point other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is Point && Equals((Point)obj);
        }

        public override int GetHashCode()
        {
            // For example, (1, 2) hashes to 397 ^ 2 = 399. Equal points always hash alike, but
            // different points may share a hash.
            return (X * 397) ^ Y;
        }

        public static bool operator ==(Point a, Point b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Point a, Point b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
