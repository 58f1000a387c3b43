/*
 * Cooks meals at a location from its ingredient artifacts for each assigned agent, then sends a
 * report of what was made to the diary. The selected Menu picks a meal template, found lazily
 * among the scenario's food templates whose names contain "meal" and cached in static fields
 * shared by every Cook. Execute loops over agents, checking availability and passing three
 * ingredients to TryCookFood, and an excellent success may repeat. TryCookFood rolls a challenge,
 * derives a corruption chance, creates the meal, consumes the ingredients and records it in
 * _recentCooks, which Report reads and ResetOrEnd clears.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Orders
{
    public class Cook : Order
    {
        /// <summary>
        /// Meals made since the last reset, keyed by agent; Report uses the keys to name who cooked
        /// and to find assigned agents who made nothing.
        /// </summary>
        private readonly Dictionary<AgentWorldData, HashSet<ArtifactWorldData>> _recentCooks = new Dictionary<AgentWorldData, HashSet<ArtifactWorldData>>();
        public enum Menu { SIMPLE_MEAL, SPECIAL_INVIGORATING_MEAL, SPECIAL_STIMULATING_MEAL, LARGE_MEAL }

        /// <summary>
        /// Both requirements are 3, so MinIngredients is 3, and Execute takes
        /// SimpleIngredientRequirement ingredients for every menu, special ones included.
        /// </summary>
        private static readonly int SimpleIngredientRequirement = 3;
        private static readonly int SpecialIngredientRequirement = 3;

        /// <summary>
        /// Only the two special menus appear here; each flag picks out that menu's template among
        /// the meals, and GetAssociatedModifier reads it back as the bonus property.
        /// </summary>
        private readonly Dictionary<Menu, ComponentTemplate.Flags> _specialMenuComponents = new Dictionary<Menu, ComponentTemplate.Flags>()
        {
            { Menu.SPECIAL_INVIGORATING_MEAL, ComponentTemplate.Flags.ENERGY_BOOST },
            { Menu.SPECIAL_STIMULATING_MEAL, ComponentTemplate.Flags.ALERTNESS_BOOST }
        };
        /// <summary>
        /// Display labels for each menu; Options hands out a copy, not this dictionary.
        /// </summary>
        private readonly Dictionary<string, Menu> _options = new Dictionary<string, Menu>
        {
            {"Simple meal", Menu.SIMPLE_MEAL },
            { "Invigorating meal", Menu.SPECIAL_INVIGORATING_MEAL},
            { "Stimulating meal", Menu.SPECIAL_STIMULATING_MEAL},
            { "Large meal", Menu.LARGE_MEAL}
        };
        /// <summary>
        /// Modifier granted by each special meal; simple and large meals have no entry and never
        /// yield a modifier.
        /// </summary>
        private readonly Dictionary<Menu, Modifier.Flags> _menuToMod = new Dictionary<Menu, Modifier.Flags>
        {
            { Menu.SPECIAL_INVIGORATING_MEAL, Modifier.Flags.INVIGORATED },
            { Menu.SPECIAL_STIMULATING_MEAL, Modifier.Flags.STIMULATED },
        };

        public Menu SelectedOption { get; set; }
        private static int MinIngredients => Math.Min(SimpleIngredientRequirement, SpecialIngredientRequirement);

        /// <summary>
        /// Static, so the resolved templates are shared by all instances and built once, by the
        /// first PriorityFoodTemplate read that finds any of them null.
        /// </summary>
        private static Dictionary<Menu, ArtifactTemplate> _specialMeals;
        private static ArtifactTemplate _simpleMeal;
        private static ArtifactTemplate _largeMeal;

        private ArtifactTemplate PriorityFoodTemplate
        {
            get
            {
                if (_specialMeals == null || _simpleMeal == null || _largeMeal == null)
                {
                    _specialMeals = new Dictionary<Menu, ArtifactTemplate>();

                    // Deferred query, re-run by each First call below; First throws
                    // InvalidOperationException if no template matches.
                    IEnumerable<ArtifactTemplate> allMeals = Location.Town.Scenario.Data.ArtifactTemplates
                        .GetTemplatesOfCategory(ArtifactCategory.Flags.FOOD)
                        .Where(m => m.Name.ToLower().Contains("meal"));

                    // Each special menu takes the first meal whose properties contain its
                    // component flag.
                    foreach (KeyValuePair<Menu, ComponentTemplate.Flags> m in _specialMenuComponents)
                    {
                        // ReSharper disable once AccessToModifiedClosure
                        _specialMeals.Add(m.Key, allMeals.First(x => x.GetProperties().Contains(m.Value)));
                    }
                    // Simple and large meals exclude any template already chosen as special, then
                    // match on name, lowercased.
                    _simpleMeal = allMeals.First(m => !_specialMeals.Values.Contains(m) && m.Name.ToLower().Contains("simple"));
                    _largeMeal = allMeals.First(m => !_specialMeals.Values.Contains(m) && m.Name.ToLower().Contains("large"));
                }

                // The default branch serves the two special menus, the only other Menu values.
                switch (this.SelectedOption)
                {
                    case Menu.SIMPLE_MEAL:
                        return _simpleMeal;
                    case Menu.LARGE_MEAL:
                        return _largeMeal;
                    default:
                        return _specialMeals[this.SelectedOption];
                }
            }
        }

        /// <summary>
        /// Each read queries the location's artifacts afresh, so counts taken after cooking see the
        /// current contents.
        /// </summary>
        private List<ArtifactWorldData> Ingredients
            => Location.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.INGREDIENT, true).ToList();

        public Cook(OrderTemplate template, Location loc) : base(template, loc)
        {
        }

        public override bool IsAvailable()
        {
            if (!base.IsAvailable())
            {
                return false;
            }

            // With, say, 2 ingredients the order is unavailable and WhyUnavailable tells the
            // player 3 are needed.
            if (Ingredients.Count < MinIngredients)
            {
                WhyUnavailable = $"Not enough ingredients. Need at least {MinIngredients} to cook a meal. ";
                return false;
            }
            return true;
        }

        public override void Execute()
        {
            // For each agent, cooking repeats only while the attempt succeeded, the agent's last
            // score is at least EXCELLENT and a roll lands at or below 0.25; if availability fails
            // midway, Execute returns and later agents do not cook.
            foreach (AgentWorldData agent in Assigned)
            {
                ArtifactTemplate food;
                do
                {
                    if (!IsAvailable())
                    {
                        return;
                    }
                    // Reading this also fills the static cache, which TryCookFood relies on when
                    // comparing against _simpleMeal.
                    food = PriorityFoodTemplate;
                    if (food == null)
                    {
                        return;
                    }
                } while (TryCookFood(agent, food, Ingredients.Take(SimpleIngredientRequirement).ToHashSet())
                && Scores[agent].Last() >= Results.EXCELLENT
                && Rng.Range(0f, 1f) <= 0.25f);
            }
        }

        /// <summary>
        /// Returns true only when a meal was made; the given ingredients are destroyed only in that
        /// case.
        /// </summary>
        public bool TryCookFood(AgentWorldData agent, ArtifactTemplate toMake, HashSet<ArtifactWorldData> ingredients)
        {
            Results result = RollChallenge(agent, GetAvailableEquipment(), 1f, true);
            float corruption = 0;
            // Unsafe spoilage sets a base corruption of 0.1, 0.2 or 0.3 and then jumps into the
            // SAFE branch, which holds the shared result logic; SAFE itself starts at 0.
            switch (Location.Waste.SpoilageLevel)
            {
                case WasteData.SpoilageLevels.RISKY:
                    corruption = 0.1f;
                    goto case WasteData.SpoilageLevels.SAFE;
                case WasteData.SpoilageLevels.UNHEALTHY:
                    corruption = 0.2f;
                    goto case WasteData.SpoilageLevels.SAFE;
                case WasteData.SpoilageLevels.NOXIOUS:
                    corruption = 0.3f;
                    goto case WasteData.SpoilageLevels.SAFE;
                case WasteData.SpoilageLevels.SAFE:
                    switch (result)
                    {
                        // A terrible roll is salvaged on a coin toss, adding 1 minus the cook
                        // skill score; for example RISKY spoilage with skill 0.6 gives 0.1 + 0.4 =
                        // 0.5.
                        case Results.TERRIBLE:
                            if (Coin.Toss())
                            {
                                corruption += 1 - agent.Personal.GetActualSkillScore(OrderTemplate.Flags.COOK);
                                goto case Results.GOOD;
                            }
                            return false;
                        // A poor roll is salvaged on 1 or 2 of a six-sided die, with the same
                        // skill penalty.
                        case Results.POOR:
                            if (Dice.RollD6() <= 2)
                            {
                                corruption += 1 - agent.Personal.GetActualSkillScore(OrderTemplate.Flags.COOK);
                                goto case Results.GOOD;
                            }
                            return false;
                        // An average roll is salvaged only on a die roll of 1.
                        case Results.AVERAGE:
                            if (Dice.RollD6() == 1)
                            {
                                corruption += 1 - agent.Personal.GetActualSkillScore(OrderTemplate.Flags.COOK);
                                goto case Results.GOOD;
                            }
                            return false;
                        // Good and excellent results keep just the spoilage corruption.
                        case Results.GOOD:
                        case Results.EXCELLENT:
                            // Simple meals never carry corruption, whatever the spoilage or roll.
                            if (toMake == _simpleMeal)
                            {
                                corruption = 0;
                            }
                            ArtifactWorldData artifact = new ArtifactWorldData(toMake, true) { CorruptionChance = corruption };
                            artifact.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
                            // Iterates a list copy of the set while each ingredient is destroyed.
                            ingredients.ToList().ForEach(i => i.Destroy());
                            if (!_recentCooks.ContainsKey(agent))
                            {
                                _recentCooks.Add(agent, new HashSet<ArtifactWorldData>());
                            }
                            _recentCooks[agent].Add(artifact);
                            ArtifactData.AddNewArtifact(artifact, Location, true);
                            return true;
                        // Any result outside the five listed throws.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                // Any spoilage level outside the four listed throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void Report()
        {
            var cinematicData = new CinematicData();
            cinematicData.ParseUtilityItemUseToSounds(RawItemUse);
            cinematicData.CustomEffects.Add(CinematicData.CustomEffectTypes.BACKGROUND_COOKING);
            // When nothing was cooked, an entry with empty text still reaches the diary with the
            // cooking effects, and the order is reset.
            if (!_recentCooks.Any())
            {
                var noResultsEntry = new CookEntry(_recentCooks, Location, string.Empty);
                noResultsEntry.AttachCinematicData(cinematicData);
                SendEntryToDiary(noResultsEntry);
                ResetOrEnd();
                return;
            }
            var makersReport = new StringBuilder();
            // One line naming the cooks and the meals made, grouped with counts.
            makersReport.AppendLine($"{_recentCooks.Keys.FirstNames()} cooked {_recentCooks.SelectMany(x => x.Value).GroupsAndCountsAsString()}. ");
            var entry = new CookEntry(_recentCooks, Location, makersReport.ToString());
            entry.AppendText(GetBrokenDescription());
            entry.AppendText(AdjustRelationshipsAndGenerateReport());
            // Assigned agents without a key in _recentCooks, whether they failed or never got a
            // turn, go to the frustration report.
            entry.AppendText(GetFrustrateAndRemoveReport(Assigned.Where(a=>!_recentCooks.ContainsKey(a)).ToList(), this));
            entry.AttachCinematicData(cinematicData);
            SendEntryToDiary(entry);
            // Clears _recentCooks after the diary has the entry, so the next run starts empty.
            ResetOrEnd();
        }

        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            // Base reset first, then this order's record of meals.
            this._recentCooks.Clear();
        }

        /// <summary>
        /// The change goes through the player's command layer instead of setting SelectedOption
        /// directly.
        /// </summary>
        public void SetFoodPriority(PlayerController player, Menu menu)
            => player.Commands.ChangeFoodPriority(this, menu);

        public override string GetOptionSummary()
        {
            var sb = new StringBuilder();
            var mealDescriptor = string.Empty;
            var specialDescription = string.Empty;
            // Each menu sets a noun phrase and a description; the summary line names the assigned
            // agents and the location.
            if (SelectedOption == Menu.SIMPLE_MEAL)
            {
                mealDescriptor = "simple meals";
                specialDescription = "These are easy to prepare and moderately reduce hunger. ";
            }
            else if (SelectedOption == Menu.LARGE_MEAL)
            {
                mealDescriptor = "large meals";
                specialDescription = "These meals will fully satisfy any survivor, but are harder to prepare and may cause illness if not prepared correctly. ";
            }
            else if (SelectedOption == Menu.SPECIAL_STIMULATING_MEAL)
            {
                mealDescriptor = "stimulating meals";
                specialDescription = "These meals may temporarily boost awareness and mental activity, but are harder to prepare and may cause illness if not prepared correctly. ";
            }
            else if (SelectedOption == Menu.SPECIAL_INVIGORATING_MEAL)
            {
                mealDescriptor = "invigorating meals";
                specialDescription = "These may temporarily boost vigor and grit, but are harder to prepare and may cause illness if not prepared correctly. ";
            }
            sb.AppendLine($"{Assigned.FirstNames()} will cook {mealDescriptor} in the {Location.Name.ToLower()}. ");
            if (!string.IsNullOrEmpty(specialDescription))
            {
                sb.AppendLine(specialDescription);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Null when the order is unavailable, otherwise a copy of the label-to-menu map.
        /// </summary>
        public Dictionary<string, Menu> Options() => IsAvailable() ? _options.ToDictionary() : null;

        public Modifier GetAssociatedModifier(ArtifactWorldData artifact)
        {
            // Compares against the static cache; while it is unbuilt these fields are null, so the
            // check falls through to the build below.
            if (artifact.Template == _simpleMeal || artifact.Template == _largeMeal)
                return null;
            if(_specialMeals == null)
            {
                // The getter is read only for its side effect of filling the cache.
                var _ = PriorityFoodTemplate;
            }
            // Finds the special menu whose template matches the artifact, turns that component's
            // property value into a chance by dividing by 100, and grants the menu's modifier if
            // the chance beats Rng.Value; a value of 40 gives 0.4. Yields null when nothing
            // matches or the roll fails.
            return _specialMeals
                .Where(kvp => kvp.Value == artifact.Template)
                .Select(kvp => new { kvp, componentProperty = this._specialMenuComponents[kvp.Key] })
                .Select(a => new { a, bonus = artifact.GetPropertyValue(a.componentProperty) / 100f })
                .Where(a => a.bonus > Rng.Value)
                .Select(a => Location.Town.Scenario.Data.MiscTemplates.GetModifier(this._menuToMod[a.a.kvp.Key]))
                .FirstOrDefault();
        }

        /// <summary>
        /// Saves SelectedOption by enum name under key 1.
        /// </summary>
        public override Dictionary<int, string> GetOptionSettings() => new Dictionary<int, string>
        {
            {1, SelectedOption.ToString()}
        };

        /// <summary>
        /// Reads the first setting as a Menu name, ignoring case; Enum.Parse throws on an unknown
        /// name.
        /// </summary>
        public override void LoadOptionSettings(string[] settings) => this.SelectedOption = (Menu)Enum.Parse(typeof(Menu), settings[0], true);
    }
}
