/*
 * Milestone records a labeled achievement with a completion flag and a counter; a new one defaults
 * to completed with a count of one.
 */
namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class Milestone
    {
        public bool Completed;
        public int Counter;

        public MilestoneTypes Label;

        public Milestone(MilestoneTypes type, bool completed = true, int count = 1)
        {
            Label = type;
            Completed = completed;
            Counter = count;
        }

        /// <summary>
        /// Members take implicit values 0 to 10 in declaration order, so inserting one shifts the
        /// numbers of those after it.
        /// </summary>
        public enum MilestoneTypes
        {
            DID_EXPERIMENT,
            DID_WALK_IN_FOG,
            DID_MOVABLE_FEAST,
            DID_BAIT_AND_SWITCH,
            DID_HIDDEN_KNOWLEDGE,
            DID_ALCHEMIST,
            DID_GOOD_SAMARITAN,
            DID_PARTY_TIME,
            DID_ROCK_AND_ROLL,
            DID_BEAT_SUPER_ZOMBIE,
            DID_BEAT_MOB
        }
    }
}
