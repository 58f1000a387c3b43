/*
 * Sets up the flee-cohesion difficulty option, tied to SURVIVOR_FLEE_COHESION, with a name,
 * description and per-state text.
 */
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class SurvivorFleeCohesion : DiffOption
    {
        /// <summary>
        /// Reverses the base direction: EASIER multiplies by 2 and HARDER by 0.5. A scenario base
        /// of 0.6 gives 1.2, 0.6 and 0.3, and UpperRange is still 2.
        /// </summary>
        public SurvivorFleeCohesion() : base(DiffFlags.SURVIVOR_FLEE_COHESION, 
            easierMod: 2f, defaultMod: 1f, harderMod: 0.5f)
        {
            Name = "Flee cohesion";
            Desc = "Adjust how a group of survivors flees from danger";
            StateDescriptions = new()
            {
                { States.OFF, "Survivors never flee" },
                { States.EASIER, "When survivors flee, they are more likely to move as a group" },
                { States.DEFAULT, "Survivors will flee together or split up according to the scenario's default rate" },
                { States.HARDER, "When survivors flee, they are more likely to split up" }
            };
        }
    }
}
