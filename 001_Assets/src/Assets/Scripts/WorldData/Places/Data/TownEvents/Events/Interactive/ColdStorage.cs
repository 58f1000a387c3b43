/*
 * Builds a choice over found food. The focal agent with the best actual COOK skill becomes the
 * cook, the agents are split into camps 1 and 2, and the first member of camp 2 is named as the
 * one who objects. Option 1 rolls the cook's skill to pick one of three meals. Each meal changes
 * every focal agent's satiation, and the outcomes also change relationships, add meals or poison.
 * Option 2 throws the food away and may set off anger at camp 2. Cinematic effects mark which
 * option ran, and Initialise must precede Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;


namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class ColdStorage : ChoiceEvent
    {
        /// <summary>
        /// Holds the result of the last roll made in DoIt.
        /// </summary>
        private bool _success;
        public override AgentWorldData PivotSurvivor => null;
        public MultiCamp Camps { get; set; }
        public AgentWorldData Cook { get; private set; }

        /// <summary>
        /// Both shortcuts resolve through Location.Town.Scenario.Data again on every read.
        /// </summary>
        public MiscTemplateManager MiscTemplates => Location.Town.Scenario.Data.MiscTemplates;
        public ArtifactTemplateManager ArtifactTemplates => Location.Town.Scenario.Data.ArtifactTemplates;

        public ColdStorage(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {
        }

        public override void Initialise()
        {
            // The highest actual COOK score wins, and ties keep FocalAgents order. First throws on
            // an empty FocalAgents.
            Cook = FocalAgents.OrderByDescending(x => x.Personal.GetActualSkillScore(OrderTemplate.Flags.COOK)).First();
            // Sorting on the bool puts Cook first, with the rest in their original order, before
            // the agents reach MultiCamp.
            Camps = new MultiCamp(FocalAgents.OrderByDescending(x => x == Cook).ToList(), true, false, 1, 2);
            UpdateIntroText("[ColdStorage - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps);

            ConfigureOptions();
            // First throws if camp 2 has no members.
            AgentWorldData caller = Camps.Camps[2].First();

            StringBuilder sb = new StringBuilder();
            sb.Append(Cook.Identity.FirstName + " found an ice cooler stocked with some kind of food. ");
            sb.Append(Cook.HeSheIt(true) + " says there's enough there to fill everyone up, but " + caller.Identity.FirstName + " doesn't want to risk it. ");
            
            UpdateIntroText(sb.ToString());

            StringBuilder take = new StringBuilder();
            take.Append(Cook.Identity.FirstName + " found an ice cooler stocked with some kind of food. ");
            take.Append(Cook.HeSheIt(true) + " said it could fill everyone up, but " + caller.Identity.FirstName + " didn't want to risk it. ");
            
            DiaryEntry.AppendText(take.ToString());
        }

        public override void ConfigureOptions()
        {
            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

            // Option 1 has no anger outcome, so Execute's motivation step runs for it unless
            // something else sets NoMotivation.
            Options[1].Title = "DO IT";
            Options[1].Description = "Eat the food";
            Options[1].ComplexOutcomes.Add(DoIt);

            Options[2].Title = "LEAVE IT";
            Options[2].Description = "Throw it away";
            Options[2].ComplexOutcomes.Add(Refuse);
            Options[2].ComplexOutcomes.Add(AngryAtRefuse);
        }

        private string DoIt()
        {
            // Written straight to the diary, so it appears before the text DoIt returns, which
            // Execute appends afterwards.
            DiaryEntry.AppendText(Cook.Identity.FirstName + " went ahead and prepared some food. ");
            // The opening effect is added before the roll, so it plays whatever the meal turns out
            // to be.
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.VAULT_OPENING);

            float skill = Cook.Personal.GetActualSkillScore(OrderTemplate.Flags.COOK);
            // One roll and the skill pick among three outcomes. Skill 0.7 with roll 0.2 feasts,
            // skill 0.7 with roll 0.9 gives OkFeast, and skill 0.3 with roll 0.6 poisons.
            // Poisoning needs both a failed roll and a skill below 0.5.
            _success = Rng.Value < skill;

            if (_success) return InstantFeast();
            if (skill < 0.5f) return PoisonedFeast();
            return OkFeast();
        }

        private string InstantFeast()
        {
            // Relationships among all focal agents, the cook included, rise by 5.
            Cook.Controller.Social.AdjustRelationshipAmongGroup(FocalAgents, 5);
            foreach (AgentWorldData agent in FocalAgents)
            {
                agent.Status.Satiation = 1;
            }
            // First throws if no FOOD template is named exactly "Simple meal". The meal count
            // comes from Rng.Range(2, 5), and the meals are created at this location.
            ArtifactData.CreateAndAddNewArtifact(ArtifactTemplates.GetTemplatesOfCategory(ArtifactCategory.Flags.FOOD).First(a => a.Name == "Simple meal"), Rng.Range(2, 5), Location);

            StringBuilder text = new StringBuilder();
            text.Append(Cook.HeSheIt(true) + " created an incredible meal. Everyone is full and getting along better with each other. ");
            text.Append("Better still, there was enough food left over to create a few extra meals. ");
            return text.ToString();
        }

        private string OkFeast()
        {
            foreach (AgentWorldData agent in FocalAgents)
            {
                // Raises satiation to 0.5 but never lowers it: 0.2 becomes 0.5, while 0.8 stays
                // 0.8.
                agent.Status.Satiation = Math.Max(agent.Status.Satiation, 0.5f);
            }
            return Cook.HeSheIt(true) + " cooked an unsatisfying meal. At least it wasn't poisonous. ";
        }

        private string PoisonedFeast()
        {
            foreach (AgentWorldData agent in FocalAgents)
            {
                agent.Status.Satiation = Math.Max(agent.Status.Satiation, 0.5f);
                // Every focal agent, the cook included, gets POISONED, and the modifier is looked
                // up again for each agent.
                agent.Status.Modifiers.AssignModifier(MiscTemplates.GetModifier(Modifier.Flags.POISONED));
            }

            // Relationships centred on the cook drop by 10, matching the text that everyone is
            // furious at the cook.
            Cook.Controller.Social.AdjustRelationshipsAroundAgent(FocalAgents, Cook, -10);
            return Cook.HeSheIt(true) + " cooked a terrible meal. The food was clearly spoiled, but " + Cook.HeSheIt(false) + " went ahead anyway. Everyone who ate it is now poisoned. They are furious at " + Cook.Identity.FirstName + ". ";
        }

        private string Refuse()
        {
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.VAULT_SLAM_SHUT);

            // The pronoun comes from the first camp-2 member, which throws if camp 2 is empty.
            return Camps.Camps[2].First().HeSheIt(true) + " threw it all away so nobody could eat it. ";
        }

        private string AngryAtRefuse()
        {
            // On a true toss nobody gets angry and the motivation step still runs; otherwise
            // NoMotivation suppresses it.
            if (Coin.Toss()) return string.Empty;
            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[2]);
        }
    }
}
