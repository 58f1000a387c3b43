/*
 * Sets up the breach difficulty option for BREACH_CHALLENGE, giving its name, description and text
 * for all four states.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class BreachChallenge : DiffOption
    {
        /// <summary>
        /// Keeps the base modifiers. For a scenario base of 6, GetModifier returns -1 when OFF, 3
        /// when EASIER, 6 when DEFAULT and 12 when HARDER.
        /// </summary>
        public BreachChallenge() : base(DiffFlags.BREACH_CHALLENGE, harderMod: 2f)
        {
            Name = "Breach challenge";
            Desc = "Adjust the number of zombies inside locations";
            StateDescriptions = new()
            {
                { States.OFF, "There are no zombies inside locations at the start of the game. Zombies may enter locations during the game" },
                { States.EASIER, "There are fewer zombies inside locations" },
                { States.DEFAULT, "There is a normal amount of zombies inside locations for the given scenario" },
                { States.HARDER, "There are more zombies inside locations" }
            };
        }
    }
}
