/*
 * Holds one Partition reference in a public field and nothing else.
 */
using Assets.Scripts.WorldData.Places;

public class PlaceHistory
{
    public Partition Partition;
}
