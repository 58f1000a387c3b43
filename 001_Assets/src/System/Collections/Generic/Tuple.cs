/*
 * Holds two values fixed at construction and compares pairs part by part with each type's default
 * comparer, so equal pairs also hash alike.
 */
namespace System.Collections.Generic
{
    /// <summary>
    /// An immutable pair with value equality, usable as a dictionary key.
    /// </summary>
    public sealed class Tuple<T1, T2> : IEquatable<Tuple<T1, T2>>
    {
        public Tuple(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; private set; }

        public T2 Second { get; private set; }

        public bool Equals(Tuple<T1, T2> other)
        {
            return other != null
                && EqualityComparer<T1>.Default.Equals(First, other.First)
                && EqualityComparer<T2>.Default.Equals(Second, other.Second);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Tuple<T1, T2>);
        }

        public override int GetHashCode()
        {
            // Scaling the first hash by 397 before the XOR keeps mirrored pairs apart: int pairs
            // (1, 2) and (2, 1) hash to 399 and 795.
            return (EqualityComparer<T1>.Default.GetHashCode(First) * 397) ^ EqualityComparer<T2>.Default.GetHashCode(Second);
        }

        public override string ToString()
        {
            return "(" + First + ", " + Second + ")";
        }
    }
}
