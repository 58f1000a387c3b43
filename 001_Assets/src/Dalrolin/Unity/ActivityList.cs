/*
 * Keeps one owner's activities in a fixed number of lists, one per lane. Add starts an activity in
 * a lane. Each UpdateActivities call advances every activity with one shared delta time, visiting
 * lanes in index order and, within a lane, activities in the order they were added. An activity
 * leaves its lane when its update returns false, or when Add, RemoveAllActivitiesOfType or Clear
 * removes it, and OnActivityEnd is raised for it.
 */
namespace Dalrolin.Unity
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The activities an owner is performing, in lanes that run side by side, updated by
    /// <see cref="UpdateActivities"/> with the delta time of a clock (none while it is paused).
    /// </summary>
    public class ActivityList<TOwner> where TOwner : class
    {
        public enum AddActivityRules
        {
            /// <summary>
            /// An activity of the same type already in the lane is ended and replaced.
            /// </summary>
            UniqueAndOverwrite
        }

        private readonly TOwner owner;
        private readonly ITimeProvider time;
        /// <summary>
        /// The lane count is fixed by the constructor, so a lane index given to Add must be from 0
        /// to laneCount - 1, or the array access throws.
        /// </summary>
        private readonly List<Activity<TOwner>>[] lanes;

        /// <summary>
        /// Raised for each activity that ends, whether it finished or was removed.
        /// </summary>
        public event Action<Activity<TOwner>> OnActivityEnd = delegate { };

        public ActivityList(TOwner owner, ITimeProvider time, int laneCount)
        {
            this.owner = owner;
            this.time = time;
            lanes = new List<Activity<TOwner>>[laneCount];
            for (int i = 0; i < laneCount; i++)
            {
                lanes[i] = new List<Activity<TOwner>>();
            }
        }

        public int Count
        {
            get
            {
                int count = 0;
                foreach (List<Activity<TOwner>> lane in lanes)
                {
                    count += lane.Count;
                }
                return count;
            }
        }

        public void Add(Activity<TOwner> activity, int lane, AddActivityRules rules)
        {
            List<Activity<TOwner>> activities = lanes[lane];
            if (rules == AddActivityRules.UniqueAndOverwrite)
            {
                // The loop runs backwards so RemoveAt does not skip the element that slides into
                // the freed index. GetType() must match exactly, so an activity of a subclass of
                // the new one's type is kept. Replaced activities end before the new one starts.
                for (int i = activities.Count - 1; i >= 0; i--)
                {
                    if (activities[i].GetType() == activity.GetType())
                    {
                        Activity<TOwner> replaced = activities[i];
                        activities.RemoveAt(i);
                        End(replaced);
                    }
                }
            }
            activities.Add(activity);
            activity.Start(owner);
        }

        public void UpdateActivities()
        {
            // While paused, activities still get OnUpdate, but with 0, so ElapsedTime stays the
            // same.
            float deltaTime = time.Paused ? 0f : time.GetDeltaTime();
            foreach (List<Activity<TOwner>> lane in lanes)
            {
                // Copied, as an activity may add or remove others while it updates.
                foreach (Activity<TOwner> activity in lane.ToArray())
                {
                    // Activity.Update has already called End before returning false, so only
                    // removal and the event are left to do here.
                    if (!activity.Update(deltaTime))
                    {
                        lane.Remove(activity);
                        OnActivityEnd(activity);
                    }
                }
            }
        }

        public void RemoveAllActivitiesOfType<T>() where T : Activity<TOwner>
        {
            foreach (List<Activity<TOwner>> lane in lanes)
            {
                for (int i = lane.Count - 1; i >= 0; i--)
                {
                    // The `is` test also matches subclasses of T, unlike Add's exact type
                    // comparison.
                    if (lane[i] is T)
                    {
                        Activity<TOwner> removed = lane[i];
                        lane.RemoveAt(i);
                        End(removed);
                    }
                }
            }
        }

        /// <summary>
        /// Ends every activity at once.
        /// </summary>
        public void Clear()
        {
            foreach (List<Activity<TOwner>> lane in lanes)
            {
                // The lane is copied and emptied before any activity ends, so OnEnd or
                // OnActivityEnd handlers do not run against a half-cleared lane.
                Activity<TOwner>[] removed = lane.ToArray();
                lane.Clear();
                foreach (Activity<TOwner> activity in removed)
                {
                    End(activity);
                }
            }
        }

        public bool IsPerformingActivity<T>() where T : Activity<TOwner>
        {
            return GetPerformingActivity<T>() != null;
        }

        /// <summary>
        /// Returns the first match by lane order, then by order of addition. Subclasses of T count
        /// as matches, and null means none was found.
        /// </summary>
        public T GetPerformingActivity<T>() where T : Activity<TOwner>
        {
            foreach (List<Activity<TOwner>> lane in lanes)
            {
                foreach (Activity<TOwner> activity in lane)
                {
                    T match = activity as T;
                    if (match != null)
                    {
                        return match;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Activity.End does nothing for an activity that has already finished, but the event is
        /// still raised here.
        /// </summary>
        private void End(Activity<TOwner> activity)
        {
            activity.End();
            OnActivityEnd(activity);
        }
    }
}
