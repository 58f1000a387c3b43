/*
 * Describes a modifier template loaded from a data row. The flag, category, visibility flags and
 * optional duration come from the row. Delays, acquisition chances and order and Vawg adjustments
 * are added afterwards through the Register methods, which fill lookup tables that the getters
 * read, returning 0 or false where nothing was registered. HasExpired compares elapsed game time
 * against the duration, and subclasses can override it and the tooltip. The Register methods use
 * Dictionary.Add, so each key can be registered only once per modifier.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Places;
using Dalrolin.Data;
using Dalrolin.Linq;

namespace Assets.Scripts.WorldData.Modifiers
{
    public class Modifier : DataTemplate
    {
        /// <summary>
        /// Set from the category_short_name column in the constructor; declared from worst to best.
        /// </summary>
        public enum Categories
        {
            VERY_BAD,
            BAD,
            NEUTRAL,
            GOOD,
            VERY_GOOD
        }
        /// <summary>
        /// Set from the short_name column in the constructor.
        /// </summary>
        public enum Flags
        {
            ADRENALIN,
            ADDICTION,
            WITHDRAWAL,
            SEARCH_KNOWLEDGE,
            BARRICADE_KNOWLEDGE,
            BREACH_KNOWLEDGE,
            DEFENSE_KNOWLEDGE,
            SPOTTING_KNOWLEDGE,
            SNIPING_KNOWLEDGE,
            CLEANING_KNOWLEDGE,
            COOKING_KNOWLEDGE,
            INVESTIGATION_KNOWLEDGE,
            PATROLLING_KNOWLEDGE,
            TRAPPING_KNOWLEDGE,
            MODIFY_KNOWLEDGE,
            TREAT_KNOWLEDGE,
            SUPER_VIGOR,
            SUPER_ACUITY,
            SUPER_WITS,
            SUPER_GRIT,
            CRIPPLED_VIGOR,
            CRIPPLED_ACUITY,
            CRIPPLED_WITS,
            CRIPPLED_GRIT,
            HANGOVER,
            IMMUNE,
            POISONED,
            NIGHT_TERROR,
            COMBAT_READY,
            MONOPHOBIA,
            LONER,
            AMNESIA,
            HIGH_METABOLISM,
            STARVING,
            EXHAUSTED,
            DISGUSTING,
            DEMOTIVATED,
            ENERGETIC,
            FOCUSED,
            PERCEPTIVE,
            ORDER_REDEMPTION,
            COMBAT_REDEMPTION,
            MINOR_SEARCH_KNOWLEDGE,
            MINOR_MODIFY_KNOWLEDGE,
            MINOR_BARRICADE_KNOWLEDGE,
            MINOR_BREACH_KNOWLEDGE,
            MINOR_DEFENSE_KNOWLEDGE,
            MINOR_SPOTTING_KNOWLEDGE,
            MINOR_SNIPING_KNOWLEDGE,
            MINOR_CLEANING_KNOWLEDGE,
            MINOR_COOKING_KNOWLEDGE,
            MINOR_INVESTIGATION_KNOWLEDGE,
            MINOR_PATROLLING_KNOWLEDGE,
            MINOR_TRAPPING_KNOWLEDGE,
            MINOR_TREAT_KNOWLEDGE,
            BRAVE,
            INVIGORATED,
            STIMULATED,
            FEVER,
            INFECTED,
            ANTIBIOTICS,
            PAINKILLERS,
            RUMOUR_MEMORY,
            ANXIETY
        }
        public Flags Flag { get; private set; }
        public Categories Category { get; private set; }
        public bool IsHidden { get; private set; }
        public bool IsPlayer { get; private set; }
        public bool IsSurvivor { get; private set; }
        /// <summary>
        /// All three delays stay null unless RegisterDelays receives a positive hour count for
        /// them.
        /// </summary>
        public TimeSpan? DelayFromStart { get; private set; }
        public TimeSpan? DelaySinceLast { get; private set; }
        public TimeSpan? DelaySinceAnything { get; private set; }
        public bool ManualExpire { get; private set; }

        /// <summary>
        /// Null when duration_in_hours is 0 or negative, in which case the base HasExpired never
        /// reports expiry.
        /// </summary>
        private readonly TimeSpan? _expiry;

        /// <summary>
        /// How long the modifier lasts; null for one that never runs out.
        /// </summary>
        public TimeSpan? Duration { get { return _expiry; } }

        /// <summary>
        /// Acquisition chances keyed by occupation, place template and already-held modifier; Add
        /// throws on a duplicate key, so each key appears once.
        /// </summary>
        private readonly Dictionary<Occupation, float> OccupationChancePerHour = new Dictionary<Occupation, float>();
        private readonly Dictionary<PlaceTemplate, float> PlaceChancePerHour = new Dictionary<PlaceTemplate, float>();
        private readonly Dictionary<Modifier, float> OtherModChancePerHour = new Dictionary<Modifier, float>();
        /// <summary>
        /// Integer adjustments per Vawg flag, read by GetVawgAdjustment and summarised by
        /// TryGetVAWGModifier.
        /// </summary>
        private readonly Dictionary<Vawg.Flags, int> VawgAdjustment = new Dictionary<Vawg.Flags, int>();
        /// <summary>
        /// Order adjustments are stored twice, by template for GetAffectedOrders and by the
        /// template's flag for the bonus lookups. RegisterOrderAdjustment writes both, so a second
        /// template with the same flag makes the second Add throw after the first dictionary has
        /// already taken its entry.
        /// </summary>
        private readonly Dictionary<OrderTemplate, float> _orderAdjustment = new Dictionary<OrderTemplate, float>();
        private readonly Dictionary<OrderTemplate.Flags, float> _orderAdjustmentFlagCache = new Dictionary<OrderTemplate.Flags, float>();

        public Modifier(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags)r.GetEnum(typeof(Flags), "short_name");
            // Example: 48 gives a 48-hour expiry; 0 leaves _expiry null.
            var duration = r.GetInt32("duration_in_hours");
            if (duration > 0)
            {
                _expiry = TimeSpan.FromHours(duration);
            }
            IsHidden = r.GetBool("is_hidden");
            IsPlayer = r.GetBool("is_player");
            IsSurvivor = r.GetBool("is_survivor");
            ManualExpire = r.GetBool("manual_expire");

            Category = (Categories)r.GetEnum(typeof(Categories), "category_short_name");
        }

        public virtual bool HasExpired(DateTime assignTime, DateTime? currentTime = null)
        {
            if (_expiry == null)
            {
                return false;
            }
            // Elapsed time runs from assignTime to currentTime, or to the game-world time when
            // none is passed. Example: with a 24-hour duration, assigned at 08:00 on day 1 and
            // checked at 08:00 on day 2, exactly 24 hours have passed, which counts as expired
            // because the test is >=.
            var timePast = (currentTime ?? TimeManager.GameWorldTime) - assignTime;
            return _expiry != null && timePast >= _expiry;
        }

        public int GetVawgAdjustment(Vawg.Flags flag)
        {
            int adj;
            // TryGetValue leaves adj at 0 for an unregistered flag, so a missing entry reads as no
            // adjustment.
            VawgAdjustment.TryGetValue(flag, out adj);
            return adj;
        }

        /// <summary>
        /// Chance per hour of picking this modifier up in a place built from the template; 0 when
        /// the template has no chance registered.
        /// </summary>
        public float GetPlaceChancePerHour(PlaceTemplate place)
        {
            float chance;
            PlaceChancePerHour.TryGetValue(place, out chance);
            return chance;
        }

        /// <summary>
        /// Chance per hour of the agent picking this modifier up through its occupation or a
        /// modifier it already holds; the highest applies, 0 when none does.
        /// </summary>
        public float GetAgentChancePerHour(AgentWorldData agent)
        {
            float chance;
            // Chances are not added together. Example: occupation 0.02 and held modifiers
            // registered at 0.05 and 0.01 give 0.05.
            OccupationChancePerHour.TryGetValue(agent.Personal.Occupation, out chance);
            foreach (var held in agent.Status.Modifiers.GetMods())
            {
                float other;
                if (OtherModChancePerHour.TryGetValue(held, out other) && other > chance) chance = other;
            }
            return chance;
        }

        /// <summary>
        /// Reduces the order adjustments to one flag and a direction. No entries gives false. A
        /// single entry gives its flag, with isBuff true when its value is zero or above. With
        /// several entries, a negative sum picks the most negative flag as a debuff; otherwise it
        /// picks the largest as a buff. Example: +10 and -25 sum to -15, so the -25 flag is
        /// returned with isBuff false.
        /// </summary>
        public bool TryGetOrderModifier(out OrderTemplate.Flags flag, out bool isBuff)
        {
            // Out parameters must be assigned before any return; these defaults carry no meaning
            // when false is returned.
            flag = OrderTemplate.Flags.BARRICADE;
            isBuff = false;
            if (_orderAdjustmentFlagCache.Count == 0)
            {
                return false;
            }
            if (_orderAdjustmentFlagCache.Count == 1)
            {
                var kv = _orderAdjustmentFlagCache.FirstOrDefault();
                flag = kv.Key;
                isBuff = kv.Value >= 0;
                return true;
            }
            // A sum of exactly 0 falls through to the buff branch.
            if (_orderAdjustmentFlagCache.ToQuery().Sum(x => x.Value) < 0)
            {
                // more bad than good
                flag = _orderAdjustmentFlagCache.ToQuery().OrderBy(x => x.Value).FirstOrDefault().Key;
                isBuff = false;
                return true;
            }
            // more good than bad
            flag = _orderAdjustmentFlagCache.ToQuery().OrderByDescending(x => x.Value).FirstOrDefault().Key;
            isBuff = true;
            return true;
        }
        /// <summary>
        /// Same reduction as TryGetOrderModifier over the Vawg adjustments. Example: +2, +1 and -1
        /// sum to 2, so the +2 flag is returned as a buff.
        /// </summary>
        public bool TryGetVAWGModifier(out Vawg.Flags flag, out bool isBuff)
        {
            flag = Vawg.Flags.VIGOR;
            isBuff = false;
            if (VawgAdjustment.Count == 0)
            {
                return false;
            }
            if (VawgAdjustment.Count == 1)
            {
                var kv = VawgAdjustment.FirstOrDefault();
                flag = kv.Key;
                isBuff = kv.Value >= 0;
                return true;
            }
            if (VawgAdjustment.ToQuery().Sum(x => x.Value) < 0)
            {
                // more bad than good
                flag = VawgAdjustment.ToQuery().OrderBy(x => x.Value).FirstOrDefault().Key;
                isBuff = false;
                return true;
            }
            // more good than bad
            flag = VawgAdjustment.ToQuery().OrderByDescending(x => x.Value).FirstOrDefault().Key;
            isBuff = true;
            return true;
        }

        public void RegisterDelays(DataRow data)
        {
            // Each column holds whole hours. A value of 0 or below leaves the matching delay as it
            // was.
            var fromStart = data.GetInt32("hours_from_start");
            if (fromStart > 0)
            {
                DelayFromStart = TimeSpan.FromHours(fromStart);
            }
            var fromLast = data.GetInt32("hours_since_last_of_this");
            if (fromLast > 0)
            {
                DelaySinceLast = TimeSpan.FromHours(fromLast);
            }

            var fromLastAnything = data.GetInt32("hours_since_last_of_any");
            if (fromLastAnything > 0)
            {
                DelaySinceAnything = TimeSpan.FromHours(fromLastAnything);
            }
        }

        public void RegisterOccupationCondition(Occupation occ, float chancePerHour)
        {
            OccupationChancePerHour.Add(occ, chancePerHour);
        }

        public void RegisterPlaceCondition(PlaceTemplate place, float chancePerHour)
        {
            PlaceChancePerHour.Add(place, chancePerHour);
        }
        public void RegisterOtherModCondition(Modifier otherModifier, float chancePerHour)
        {
            OtherModChancePerHour.Add(otherModifier, chancePerHour);
        }
        public void RegisterOrderAdjustment(OrderTemplate order, float percent)
        {
            _orderAdjustment.Add(order, percent);
            _orderAdjustmentFlagCache.Add(order.Flag, percent);
        }
        public void RegisterVawgAdjustment(Vawg.Flags vawg, int adj)
        {
            VawgAdjustment.Add(vawg, adj);
        }
        public List<OrderTemplate> GetAffectedOrders()
        {
            // Lists the affected templates from largest adjustment to smallest, so buffs come
            // before penalties.
            return _orderAdjustment.ToQuery().OrderByDescending(x => x.Value).Select(x => x.Key).ToList();
        }
        public float GetOrderBonus(OrderTemplate.Flags oFlag)
        {
            // Indexing throws KeyNotFoundException for a flag with no registered adjustment. Check
            // HasOrderBonus first, or use TryGetOrderBonus, which gives false and a bonus of 0
            // instead.
            return _orderAdjustmentFlagCache[oFlag];
        }
        public bool HasOrderBonus(OrderTemplate.Flags oFlag)
        {
            return _orderAdjustmentFlagCache.ContainsKey(oFlag);
        }
        public bool TryGetOrderBonus(OrderTemplate.Flags oFlag, out float bonus)
        {
            return _orderAdjustmentFlagCache.TryGetValue(oFlag, out bonus);
        }

        /// <summary>
        /// Returns the template description; agent is unused here and may be null.
        /// </summary>
        public virtual string GetToolTip(AgentWorldData agent = null)
        {
            return Desc;
        }
    }
}
