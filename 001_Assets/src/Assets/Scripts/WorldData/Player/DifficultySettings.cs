/*
 * Holds one difficulty option object per flag. The field initializer builds a new set for each
 * DifficultySettings, so separate instances never share option objects. State changes go either
 * through a flag lookup or straight to a given option object.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Player.DiffOptions;

namespace Assets.Scripts.WorldData.Player
{
    public class DifficultySettings
    {
        /// <summary>
        /// This is a public, mutable field, and DiffController reads whatever it holds. Any lookup
        /// by a flag missing from this table throws KeyNotFoundException.
        /// </summary>
        public Dictionary<DiffOption.DiffFlags, DiffOption> Options = new Dictionary<DiffOption.DiffFlags, DiffOption>
        {
            {DiffOption.DiffFlags.ZOMBIE_FLOW_RATE, new ZombieFlowRate()},
            {DiffOption.DiffFlags.ZOMBIE_ATTACK_FREQUENCY, new ZombieAttackFrequency()},
            {DiffOption.DiffFlags.ZOMBIE_DAMAGE_SURVIVORS, new ZombieDamageSurvivors()},
            {DiffOption.DiffFlags.ZOMBIE_DAMAGE_ENTRANCES, new ZombieDamageEntrances()},
            {DiffOption.DiffFlags.ZOMBIE_MAP_MOVEMENT, new ZombieMapMoveSpeed()},
            {DiffOption.DiffFlags.TRAVEL_DISRUPTION, new TravelDisruption()},
            {DiffOption.DiffFlags.ORDER_CHALLENGE, new OrderChallenge()},
            {DiffOption.DiffFlags.ITEMS_CONSUMABLE_DENSITY, new ConsumableItemDensity()},
            {DiffOption.DiffFlags.SURVIVOR_PREJUDICES, new PrejudiceCount()},
            {DiffOption.DiffFlags.SURVIVOR_DISAGREEMENT_INJURY, new SurvivorOnSurvivorInjuries()},
            {DiffOption.DiffFlags.SURVIVOR_FLEE_COHESION, new SurvivorFleeCohesion()},
            {DiffOption.DiffFlags.SURVIVOR_STATUS_IMPACT, new SurvivorStatusImpact()},
            {DiffOption.DiffFlags.EVENTS_AGGRESSIVE, new EventsAggressive()},
            {DiffOption.DiffFlags.ANXIETY_IMPACT, new AnxietyImpact()},
            {DiffOption.DiffFlags.WASTE_IMPACT, new WasteImpact()},
            {DiffOption.DiffFlags.DILEMMA_CHANCE, new DilemmaChance()},
            {DiffOption.DiffFlags.INVESTIGATION_CHALLENGE, new InvestigationChance()},
            {DiffOption.DiffFlags.BREACH_CHALLENGE, new BreachChallenge()},
            {DiffOption.DiffFlags.CONCEALMENT, new ConcealmentChance()},
            {DiffOption.DiffFlags.WEATHER_IMPACT, new WeatherImpact()},
            {DiffOption.DiffFlags.POWER_SECURITY, new PowerSecurity()},
            {DiffOption.DiffFlags.WEAPON_LIMIT, new WeaponLimit()},
};
        public void ChangeSetting(DiffOption.DiffFlags option, DiffOption.States state)
        {
            // The indexer throws for a flag not in Options, and no entry is ever added here.
            Options[option].State = state;
        }

        public void ChangeSetting(DiffOption option, DiffOption.States state)
        {
            // Does not look in Options, so the object need not belong to this instance.
            option.State = state;
        }
    }
}
