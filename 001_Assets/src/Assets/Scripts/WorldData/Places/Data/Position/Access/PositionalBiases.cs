namespace Assets.Scripts.WorldData.Places.Data.Position.Access
{
    /// <summary>
    /// Where in the town the planner prefers to put a location: anywhere, at the edge of the free
    /// plots, as far from or as near to the town centre as it can.
    /// </summary>
    public enum PositionalBiases
    {
        ANYWHERE,
        ANY_EDGE,
        AWAY_FROM_CENTRE,
        CENTRAL
    }
}
