/*
 * Checks the social makeup of the living focal agents against ranges read from a data row: the
 * total of prejudices among them, the counts of FRIENDS and ENEMIES relationship states, and the
 * average relationship percentage. The living agents are collected into a set once, then each
 * enabled range is tested in turn, and the first failure returns false. Relationship states and
 * averages come from the social data of the sector's active player. A limit of zero or less is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Data;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    public class RelationshipAndGroups : ConditionTemplate
    {

        private int MinPrejudices { get; set; }
        private int MaxPrejudices { get; set; }
        private int MinHighlyLiked { get; set; }
        private int MaxHighlyLiked { get; set; }
        private int MinHated { get; set; }
        private int MaxHated { get; set; }
        private float MinAveragePercent { get; set; }
        private float MaxAveragePercent { get; set; }

        public RelationshipAndGroups(String flagString, DataRow data, Database db) : base(flagString, data, db)
        {
            MinPrejudices = data.GetInt32("at_least_prejudices");
            MaxPrejudices = data.GetInt32("at_most_prejudices");
            MinHighlyLiked = data.GetInt32("at_least_highly_liked");
            MaxHighlyLiked = data.GetInt32("at_most_highly_liked");
            MinHated = data.GetInt32("at_least_highly_hated");
            MaxHated = data.GetInt32("at_most_highly_hated");
            MinAveragePercent = data.GetAsPercent("min_average_relationship_percent");
            MaxAveragePercent = data.GetAsPercent("max_average_relationship_percent");
        }

        public override bool ConditionsMet(Sector town, IEnumerable<AgentWorldData> focalAgents)
        {
            // A null or empty agent list throws instead of failing, unlike several sibling
            // conditions that return false.
            if (focalAgents == null || !focalAgents.Any())
                throw new Exception("No focal agents to check against relationship condition; this should not happen");

            var aliveAgents = focalAgents.Living();

            var focals = aliveAgents as AgentWorldData[] ?? aliveAgents.ToArray();
            // Fewer than two living agents have no relationships between them, so the condition
            // fails before any range is looked at.
            if (focals.Count() < 2)
                return false;
            var aliveHash = focals.ToHashSet();
            if (MinPrejudices > 0 || MaxPrejudices > 0)
            {
                // Counts prejudice entries per agent against the others here, so one agent
                // prejudiced against two of them adds 2.
                var total = aliveHash.Sum(a => a.Personal.PrejudiceAgainst.Count(aliveHash.Contains));
                if (MinPrejudices > 0 && total < MinPrejudices)
                    return false;
                if (MaxPrejudices > 0 && total > MaxPrejudices)
                    return false;
            }

            int highlyLiked = 0;
            int hated = 0;
            var playerData = town.Players.ActivePlayer.Social;
            // Every ordered pair is looked up, so (a, b) and (b, a) are checked separately. Three
            // agents give six lookups, and a pair that is FRIENDS in both directions adds 2 to
            // highlyLiked.
            foreach (var a in aliveHash)
            {
                foreach (var b in aliveHash)
                {
                    if (a != b)
                    {
                        var relState = playerData.GetRelationshipState(a, b);
                        if (relState == Player.SocialData.RelationshipStates.FRIENDS)
                            highlyLiked++;
                        else if (relState == Player.SocialData.RelationshipStates.ENEMIES)
                            hated++;
                    }
                }
            }

            // Each bound is active only when it is above zero: with MinHated 1 and MaxHated 0, two
            // ENEMIES results pass and zero results fail.
            if (MinHated > 0 && hated < MinHated)
                return false;
            if (MaxHated > 0 && hated > MaxHated)
                return false;
            if (MinHighlyLiked > 0 && highlyLiked < MinHighlyLiked)
                return false;
            if (MaxHighlyLiked > 0 && highlyLiked > MaxHighlyLiked)
                return false;

            // The average is fetched only when a percent bound is set, and the GetAsPercent values
            // from the row are compared directly against it.
            if (MinAveragePercent > 0 || MaxAveragePercent > 0)
            {
                var avgPer = playerData.GetAverageRelationships(aliveHash);
                if (MinAveragePercent > 0 && avgPer < MinAveragePercent)
                    return false;
                if (MaxAveragePercent > 0 && avgPer > MaxAveragePercent)
                    return false;
            }

            return true;
        }

        public override String ToString()
        {
            return "RELATIONSHIP SNAPSHOT: " + this.Flag + " | min/max prej: " + MinPrejudices + "/" + MaxPrejudices
                + " | min/max liked: " + MinHighlyLiked + "/" + MaxHighlyLiked + " | min/max hated: " + MinHated + "/" + MaxHated
                + " | min/max %: " + MinAveragePercent.ToString("P") + "/" + MaxAveragePercent.ToString("P");
        }
    }
}
