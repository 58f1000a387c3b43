using System;
using System.Collections.Generic;

namespace ZafehouseDiaries.Unity.UserInterface
{
	/// <summary>
	/// An unordered pair: (a, b) equals (b, a), so a set of pairs holds each two members once.
	/// </summary>
	public struct Pair<T> : IEquatable<Pair<T>>
	{
		public readonly T First;
		public readonly T Second;

		public Pair(T first, T second)
		{
			First = first;
			Second = second;
		}

		public bool Equals(Pair<T> other)
		{
			var comparer = EqualityComparer<T>.Default;
			return (comparer.Equals(First, other.First) && comparer.Equals(Second, other.Second))
				|| (comparer.Equals(First, other.Second) && comparer.Equals(Second, other.First));
		}

		public override bool Equals(object obj)
		{
			return obj is Pair<T> other && Equals(other);
		}

		public override int GetHashCode()
		{
			var comparer = EqualityComparer<T>.Default;
			// Symmetric in the two members, to match Equals.
			return (First == null ? 0 : comparer.GetHashCode(First)) ^ (Second == null ? 0 : comparer.GetHashCode(Second));
		}
	}
}
