/*
 * Tests how many focal agents are alive and how many are dead against ranges from the data row.
 * Before that, it requires that the first agent is in a building with no mission running there.
 * The counts cover every focal agent passed in, with no location filter, while
 * applies_to_same_location is read and shown only by ToString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Data;
using UnityEngine;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    public class SurvivorCountTemplate : ConditionTemplate
    {
        public bool MustBeInSameLocation { get; private set; }
        public bool MustBeInBuilding { get; private set; }
        private int MinAlive { get; set; }
        private int MaxAlive { get; set; }
        private int MinDead { get; set; }
        private int MaxDead { get; set; }

        public SurvivorCountTemplate(String flagString, DataRow data, Database db) : base(flagString, data, db)
        {
            MustBeInSameLocation = data.GetBool("applies_to_same_location");
            MinAlive = data.GetInt32("at_least_alive");
            MinDead = data.GetInt32("at_least_dead");
            MaxAlive = data.GetInt32("at_most_alive");
            MaxDead = data.GetInt32("at_most_dead");
            // This is always set to true here, so the building check in ConditionsMet runs for
            // every instance.
            MustBeInBuilding = true;
        }

        public override bool ConditionsMet(Sector town, IEnumerable<AgentWorldData> focalAgents)
        {
            // With no agents, the building check is skipped and both counts are zero, so the
            // result rests on the ranges alone.
            if (MustBeInBuilding && focalAgents.Any())
            {
                var loc = focalAgents.First().Place.CurrentLocation;
                if (loc.Category != Location.Categories.BUILDING)
                    return false;
                if (loc.MissionController.IsMissionHere)
                    return false;
            }

            var dead = focalAgents.Count(a => a.Status.IsDead);
            int alive = focalAgents.Count(a => a.Status.IsAlive);

            // Unlike sibling conditions, zero is an active limit here and only a negative value
            // disables one: MinAlive 0 with MaxAlive 0 passes only when no agent is alive.
            if (MinAlive >= 0)
            {
                if (alive < MinAlive)
                    return false;
            }
            if (MaxAlive >= 0)
            {
                if (alive > MaxAlive)
                    return false;
            }
            if (MinDead >= 0)
            {
                if (dead < MinDead)
                    return false;
            }
            if (MaxDead >= 0)
            {
                if (dead > MaxDead)
                    return false;
            }
            return true;
        }


        public override string ToString()
        {
            return "SNAPSHOT: same location - " + MustBeInSameLocation + " | min/max alive " + MinAlive + "/" + MaxAlive +
                   " | min/max dead " + MinDead + "/ " + MaxDead;
        }
    }
}
