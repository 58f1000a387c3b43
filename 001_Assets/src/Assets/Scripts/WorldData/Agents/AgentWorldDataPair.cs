using System;
using System.Collections.Generic;
using Assets.Scripts.Extensions;

namespace Assets.Scripts.WorldData.Agents
{
    /// <summary>
    /// Two distinct agents. Pairs are equal whatever their order, so (a, b) and (b, a) collapse
    /// into one under Distinct.
    /// </summary>
    public class AgentWorldDataPair : IEquatable<AgentWorldDataPair>
    {
        public AgentWorldData First { get; private set; }
        public AgentWorldData Second { get; private set; }

        public List<AgentWorldData> AsList { get { return new List<AgentWorldData> { First, Second }; } }

        /// <summary>
        /// "Anna and Ben", highlighted like other name lists.
        /// </summary>
        public string FirstNames { get { return AsList.FirstNames(true); } }

        public AgentWorldDataPair(AgentWorldData first, AgentWorldData second)
        {
            First = first;
            Second = second;
        }

        public bool Equals(AgentWorldDataPair other)
        {
            if (other == null) return false;
            return (First == other.First && Second == other.Second) || (First == other.Second && Second == other.First);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AgentWorldDataPair);
        }

        public override int GetHashCode()
        {
            // XOR is order-independent, matching Equals.
            return (First == null ? 0 : First.GetHashCode()) ^ (Second == null ? 0 : Second.GetHashCode());
        }
    }
}
