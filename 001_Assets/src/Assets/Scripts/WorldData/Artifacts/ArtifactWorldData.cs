/*
 * Represents one artifact instance in the world, layered over a shared ArtifactTemplate.
 * Per-instance numeric properties live in _components and are mirrored by flag in
 * _componentFlagCache, which every property lookup reads. Final bonuses are the template's base
 * values plus per-instance increments stored by Modify. Order bonuses first try the final bonus
 * mapped from the order, and otherwise weigh property values by the order's PropertyBonuses.
 * Artifacts can hold other artifacts per category up to template limits and unload them into their
 * partition, and the consumable helpers pick artifacts carrying the required properties and spend
 * them, destroying any that are used up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Collections.Generic;
using Dalrolin.Core;
using Dalrolin.Unity.Entities;
using UnityEngine;

namespace Assets.Scripts.WorldData.Artifacts
{
    /// <summary>
    /// Mutable per-instance state (properties, modifications, concealment, contents, partition)
    /// sits on top of the immutable Template, so two artifacts from the same template can differ in
    /// name, bonuses and contents.
    /// </summary>
    public class ArtifactWorldData : WorldData
    {
        /// <summary>
        /// Word put in front of the name once the artifact has any modification; ModifiedPrefix may
        /// decorate it further.
        /// </summary>
        private string _modifiedPrefix = "Modified";
        /// <summary>
        /// Property values keyed by component template; the source of truth that SetPropertyValue
        /// writes and the JUST_PROPERTIES tooltip reads.
        /// </summary>
        private readonly Dictionary<ComponentTemplate, int> _components = new Dictionary<ComponentTemplate, int>();
        /// <summary>
        /// The same values keyed by each component's Flag, rebuilt by RefreshComponentsCache; all
        /// HasProperty and GetPropertyValue lookups go through this map, so it must stay in step
        /// with _components.
        /// </summary>
        private Dictionary<ComponentTemplate.Flags, int> _componentFlagCache = new Dictionary<ComponentTemplate.Flags, int>();
        /// <summary>
        /// Increments added to the template's base final bonuses; each entry is kept in 0..1 by
        /// Modify, and a non-empty map is what makes IsModified true.
        /// </summary>
        private readonly Dictionary<FinalBonuses, float> _modFinalBonuses = new Dictionary<FinalBonuses, float>();
        /// <summary>
        /// Stored artifacts per category. It stays empty unless the template declares containers,
        /// in which case the constructor creates one empty set per allowed category.
        /// </summary>
        private readonly Dictionary<ArtifactCategory.Flags, HashSet<ArtifactWorldData>> _container = new Dictionary<ArtifactCategory.Flags, HashSet<ArtifactWorldData>>();
        /// <summary>
        /// Chosen at random in the constructor; when null, the Concealment getter lazily falls back
        /// to the VISIBLE state.
        /// </summary>
        private ConcealmentState _concealment;

        public enum FinalBonuses { COMBAT, BREACHING, SPOTTING, SNIPING, NUTRITION, COOKING, SEARCHING, CLEANING, INVESTIGATE, MODIFY, BARRICADE, TRAPS, ENCUMBRANCE, TREATMENT, PROTECTION, DAMAGE, ENTERTAINMENT, QUALITY, SCRAP, QUIETNESS }
        public enum ProtectiveBonuses { HEAD, BODY, ARMS, LEGS }

        public enum OperationalModes
        {
            NONE,
            MANUAL_ON,
            MANUAL_OFF
        }

        /// <summary>
        /// Protection area to the body-part categories it covers, e.g. HEAD covers ear, eye, head
        /// and mouth.
        /// </summary>
        public static readonly Dictionary<ProtectiveBonuses, List<BodyPartCategory.Flags>> PartsToCategory = new Dictionary<ProtectiveBonuses, List<BodyPartCategory.Flags>>
        {
            {ProtectiveBonuses.HEAD, new List<BodyPartCategory.Flags> {BodyPartCategory.Flags.EAR, BodyPartCategory.Flags.EYE, BodyPartCategory.Flags.HEAD, BodyPartCategory.Flags.MOUTH } },
            {ProtectiveBonuses.BODY, new List<BodyPartCategory.Flags> {BodyPartCategory.Flags.STOMACH, BodyPartCategory.Flags.CHEST } },
            {ProtectiveBonuses.ARMS, new List<BodyPartCategory.Flags> { BodyPartCategory.Flags.ARM } },
            {ProtectiveBonuses.LEGS, new List<BodyPartCategory.Flags> { BodyPartCategory.Flags.LEG } },
        };

        /// <summary>
        /// Display keys for the tooltip dictionaries. Every FinalBonuses value has an entry, and
        /// GetFinalBonuses indexes this map directly.
        /// </summary>
        private static readonly Dictionary<FinalBonuses, string> BonusStrings = new Dictionary<FinalBonuses, string>
        {
            { FinalBonuses.COMBAT, "Combat"},
            {FinalBonuses.BREACHING, "Breach"},
            {FinalBonuses.INVESTIGATE, "Investigate"},
            {FinalBonuses.SPOTTING, "Spot"},
            {FinalBonuses.SEARCHING, "Search"},
            {FinalBonuses.CLEANING, "Clean"},
            {FinalBonuses.SNIPING, "Snipe"},
            {FinalBonuses.NUTRITION, "Nutrition"},
            {FinalBonuses.MODIFY, "Modify"},
            {FinalBonuses.BARRICADE, "Barricade"},
            {FinalBonuses.TRAPS, "Trap"},
            {FinalBonuses.COOKING, "Cook"},
            {FinalBonuses.TREATMENT, "Treatment"},
            {FinalBonuses.ENCUMBRANCE, "Encumbrance"},
            {FinalBonuses.PROTECTION, "Protection"},
            {FinalBonuses.DAMAGE, "Damage"},
            {FinalBonuses.ENTERTAINMENT, "Entertainment"},
            {FinalBonuses.QUALITY, "Quality"},
            {FinalBonuses.QUIETNESS, "Quietness"},
            {FinalBonuses.SCRAP, "Scrap"},
        };

        /// <summary>
        /// Orders whose order bonus stands in for a final bonus the template lacks; GetFinalBonuses
        /// uses it only as a fallback. Each listed bonus maps to exactly one order.
        /// </summary>
        private static readonly Dictionary<FinalBonuses, List<OrderTemplate.Flags>> BonusToOrder = new Dictionary<FinalBonuses, List<OrderTemplate.Flags>>
        {
            {FinalBonuses.COMBAT, new List<OrderTemplate.Flags> { OrderTemplate.Flags.DEFEND }},
            {FinalBonuses.BREACHING, new List<OrderTemplate.Flags> { OrderTemplate.Flags.BREACH }},
            {FinalBonuses.SPOTTING, new List<OrderTemplate.Flags> { OrderTemplate.Flags.SPOT }},
            {FinalBonuses.INVESTIGATE, new List<OrderTemplate.Flags> { OrderTemplate.Flags.INVESTIGATE }},
            {FinalBonuses.SEARCHING, new List<OrderTemplate.Flags> { OrderTemplate.Flags.SEARCH }},
            {FinalBonuses.CLEANING, new List<OrderTemplate.Flags> { OrderTemplate.Flags.CLEAN }},
            {FinalBonuses.SNIPING, new List<OrderTemplate.Flags> { OrderTemplate.Flags.SNIPE }},
            {FinalBonuses.MODIFY, new List<OrderTemplate.Flags>{ OrderTemplate.Flags.MODIFY }},
            {FinalBonuses.COOKING, new List<OrderTemplate.Flags> { OrderTemplate.Flags.COOK }},
            {FinalBonuses.BARRICADE, new List<OrderTemplate.Flags> { OrderTemplate.Flags.BARRICADE}},
            {FinalBonuses.TRAPS, new List<OrderTemplate.Flags> { OrderTemplate.Flags.TRAPPING }},
            {FinalBonuses.TREATMENT, new List<OrderTemplate.Flags>() { OrderTemplate.Flags.TREAT}},
        };

        /// <summary>
        /// Reverse of BonusToOrder, plus PATROL (scored as COMBAT) and FIX_POWER (scored as
        /// MODIFY), so several orders can share one bonus. Orders missing here make the order-based
        /// TryGetFinalBonus throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<OrderTemplate.Flags, FinalBonuses> OrderToBonus = new Dictionary<OrderTemplate.Flags, FinalBonuses>
        {
            {OrderTemplate.Flags.DEFEND, FinalBonuses.COMBAT},
            {OrderTemplate.Flags.BREACH, FinalBonuses.BREACHING},
            {OrderTemplate.Flags.SPOT, FinalBonuses.SPOTTING},
            {OrderTemplate.Flags.INVESTIGATE, FinalBonuses.INVESTIGATE},
            {OrderTemplate.Flags.SEARCH, FinalBonuses.SEARCHING},
            {OrderTemplate.Flags.CLEAN, FinalBonuses.CLEANING},
            {OrderTemplate.Flags.SNIPE, FinalBonuses.SNIPING},
            {OrderTemplate.Flags.MODIFY, FinalBonuses.MODIFY},
            {OrderTemplate.Flags.COOK, FinalBonuses.COOKING},
            {OrderTemplate.Flags.BARRICADE, FinalBonuses.BARRICADE},
            {OrderTemplate.Flags.TRAPPING, FinalBonuses.TRAPS},
            {OrderTemplate.Flags.TREAT, FinalBonuses.TREATMENT},

            {OrderTemplate.Flags.PATROL, FinalBonuses.COMBAT},
            {OrderTemplate.Flags.FIX_POWER, FinalBonuses.MODIFY},

        };

        /// <summary>
        /// Templates for this artifact
        /// </summary>
        public ArtifactTemplate Template { get; set; }
        /// <summary>
        /// Set true at construction and whenever Concealment is assigned; ChangeConcealment writes
        /// the field directly and leaves this untouched.
        /// </summary>
        public bool Updated = true;

        /// <summary>
        /// Picks a concealment state by weight from the template, where each entry's Value is its
        /// weight. With generateComponents false, _components and the flag cache stay empty, so the
        /// artifact starts with no properties at all.
        /// </summary>
        public ArtifactWorldData(ArtifactTemplate template, bool generateComponents = true)
        {
            Template = template;

            _concealment = template.GetAllConcealmentStates().RandomElementByWeight(x => x.Value).Key;

            if (generateComponents)
            {
                // The template's values are copied into a new dictionary so later SetPropertyValue
                // calls change only this instance, and the flag cache is rebuilt right after,
                // since every lookup reads the cache.
                _components = template.GetComponentTemplates().ToDictionary(x => x.Key, x => x.Value);
                RefreshComponentsCache();
            }

            if (Template.Containers.Any())
            {
                // One empty set per category the template allows; TryAddToContainer and
                // UnloadContainer index these keys and rely on them existing.
                _container = Template.Containers.ToDictionary(x => x.Key, x => new HashSet<ArtifactWorldData>());
            }
        }

        /// <summary>
        /// Builds a display-keyed map over every FinalBonuses value. A bonus the template defines
        /// is added directly, with ENCUMBRANCE scaled by 100 only when includeEncumbrance is true;
        /// when it is false, ENCUMBRANCE falls to the else branch and is added unscaled. A bonus
        /// the template lacks falls back to its mapped order's bonus, and bonuses with no order
        /// mapping, such as NUTRITION, are left out.
        /// </summary>
        private Dictionary<string, float> GetFinalBonuses(bool includeEncumbrance = true)
        {

            var dict = new Dictionary<String, float>();
            var values = Enum.GetValues(typeof(FinalBonuses));
            foreach (FinalBonuses value in values)
            {
                float val;
                if (TryGetFinalBonus(value, out val))
                {
                    if (value == FinalBonuses.ENCUMBRANCE && includeEncumbrance)
                    {
                        dict.Add(BonusStrings[value], val * 100);
                    }
                    else
                    {
                        if (!BonusStrings.ContainsKey(value))
                        {
                            throw new Exception("Couldn't find bonus string for " + value);
                        }
                        dict.Add(BonusStrings[value], val);

                    }
                }
                else if (BonusToOrder.ContainsKey(value))
                {
                    foreach (OrderTemplate.Flags order in BonusToOrder[value])
                    {
                        // Resolves the order template through the active sector's scenario, so
                        // this fallback needs a loaded current model.
                        OrderTemplate oT = DomainGameEntity.CurrentModel.ActiveSector.Scenario.Data.OrderTemplateManager.GetOrderTemplate(order);
                        // TryGetFinalBonus will already have failed for this bonus, so in practice
                        // this computes the weighted property score or fails on missing mandatory
                        // properties.
                        if (TryGetOrderBonus(oT, out val))
                        {
                            dict.Add(BonusStrings[value], val);
                        }
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// The wrapper over _modFinalBonuses is created on the first call and cached in
        /// readOnlyFinalBonuses, so later calls return the same object.
        /// </summary>
        public ReadOnlyDictionary<FinalBonuses, float> GetFinalBonusModifiers()
        {
            if (readOnlyFinalBonuses == null)
            {
                readOnlyFinalBonuses = new ReadOnlyDictionary<FinalBonuses, float>(_modFinalBonuses);
            }

            return readOnlyFinalBonuses;
        }

        /// <summary>
        /// Raw prefix without the corruption decoration that ModifiedPrefix adds; both setters
        /// write the same field.
        /// </summary>
        public string BaseModifiedPrefix
        {
            get { return _modifiedPrefix; }
            set { _modifiedPrefix = value; }
        }
        public string ModifiedPrefix
        {
            get
            {
                // Any positive corruption chance adds a lead word and lowercases the stored
                // prefix, e.g. "Modified" becomes "Flimsy modified".
                if (CorruptionChance > 0f)
                {
                    return "Flimsy " + _modifiedPrefix.ToLower();
                }
                return _modifiedPrefix;

            }
            set { _modifiedPrefix = value; }
        }

        /// <summary>
        /// Unmodified artifacts show the template name. Modified ones get the prefix plus the
        /// lowercased name, e.g. template "Axe" yields "Modified axe".
        /// </summary>
        public string Name
        {
            get
            {
                if (!IsModified)
                {
                    return UnmodifiedName;
                }
                return ModifiedPrefix + " " + UnmodifiedName.ToLower();

            }
        }

        public string UnmodifiedName
        {
            get
            {
                return Template.Name;
            }
        }

        public string Desc
        {
            get { return Template.Desc; }
        }

        /// <summary>
        /// Reads the MANUAL_SETTING property: absent gives NONE, 0 gives MANUAL_OFF, and any other
        /// value, negatives included, gives MANUAL_ON.
        /// </summary>
        public OperationalModes CurrentModeSetting
        {
            get
            {
                int val;
                if (TryGetPropertyValue(ComponentTemplate.Flags.MANUAL_SETTING, out val))
                {
                    if (val == 0)
                    {
                        return OperationalModes.MANUAL_OFF;
                    }
                    return OperationalModes.MANUAL_ON;
                }
                return OperationalModes.NONE;
            }
        }

        /// <summary>
        /// Unlike Name, the plural form is appended without lowercasing.
        /// </summary>
        public string PluralName
        {
            get
            {
                if (!IsModified)
                {
                    return UnmodifiedPluralName;
                }
                return ModifiedPrefix + " " + UnmodifiedPluralName;
            }
        }

        public string UnmodifiedPluralName
        {
            get
            {
                return Template.PluralName;
            }
        }

        /// <summary>
        /// Remaining units of a stackable or consumable artifact; -1 signals that the artifact has
        /// no ACCUMULATION property, not an empty stock.
        /// </summary>
        public int Accumulation
        {
            get
            {
                int val;
                if (TryGetPropertyValue(ComponentTemplate.Flags.ACCUMULATION, out val))
                {
                    return val;
                }
                return -1;
            }
        }

        public ConcealmentState Concealment
        {
            get
            {
                // Null-coalescing assignment caches the VISIBLE state on first read, so an
                // artifact whose state was never set reads as visible from then on.
                return this._concealment ??
                       (this._concealment = DomainGameEntity.CurrentModel.ActiveSector.Scenario.Data.ArtifactTemplates.
                                                             GetConcealmentState(Assets.Scripts.WorldData.Templates.Artifacts.ConcealmentState.Flags.VISIBLE));
            }
            // Assignments through the property flag the artifact as Updated.
            set { this._concealment = value; Updated = true; }
        }

        /// <summary>
        /// Gets weapon scores for this artifact broken down by Combat, Sniping and Breaching
        /// </summary>
        public Dictionary<FinalBonuses, float> WeaponSummary
        {
            // Includes only the three weapon bonuses the template actually defines, each with its
            // modifications applied and clamped, so the result can be empty.
            get
            {
                var dict = new Dictionary<FinalBonuses, float>();

                if (HasFinalBonus(FinalBonuses.COMBAT))
                {
                    dict.Add(FinalBonuses.COMBAT, GetFinalBonus(FinalBonuses.COMBAT));
                }
                if (HasFinalBonus(FinalBonuses.SNIPING))
                {
                    dict.Add(FinalBonuses.SNIPING, GetFinalBonus(FinalBonuses.SNIPING));
                }
                if (HasFinalBonus(FinalBonuses.BREACHING))
                {
                    dict.Add(FinalBonuses.BREACHING, GetFinalBonus(FinalBonuses.BREACHING));
                }

                return dict;
            }
        }

        /// <summary>
        /// Gets a breakdown of protection for this artifact, by area affected - Head, Body, Arms and Legs.
        /// </summary>
        public Dictionary<ProtectiveBonuses, float> ProtectionSummary
        {

            get
            {
                // Comes straight from the template, so per-instance Modify calls don't show up
                // here.
                return Template.ProtectionSummary.ToDictionary();
            }
        }

        /// <summary>
        /// Delegates to the template; instance modifications are not applied.
        /// </summary>
        public float GetProtBonuses(ProtectiveBonuses bonus)
        {
            return Template.GetProtBonus(bonus);
        }

        public int MaxAttacksPerRound
        {
            get
            {
                // Attack limits are only meaningful for combat artifacts, so asking a non-combat
                // artifact is treated as a caller error.
                if (!HasFinalBonus(FinalBonuses.COMBAT))
                {
                    throw new Exception("Trying to get max attacks per round for artifact that doesn't have a combat score");
                }
                int val;
                if (TryGetPropertyValue(ComponentTemplate.Flags.MAX_ATTACKS_PER_ROUND, out val))
                {
                    return val;
                }
                // Defaults to a single attack when the combat artifact has no
                // MAX_ATTACKS_PER_ROUND property.
                return 1;
            }
        }

        public int MaxTargetsPerAttack
        {
            get
            {
                if (!HasFinalBonus(FinalBonuses.COMBAT))
                {
                    throw new Exception("Trying to get max targets per attack for artifact that doesn't have a combat score");
                }
                int val;
                if (TryGetPropertyValue(ComponentTemplate.Flags.MAX_TARGETS_PER_ATTACK, out val))
                {
                    return val;
                }
                // Defaults to one target when MAX_TARGETS_PER_ATTACK is absent.
                return 1;
            }
        }



        public float CorruptionChance { get; set; }

        public bool IsDestroyed { get; set; }

        /// <summary>
        /// Non-null once the artifact is placed in the world; TryAddToContainer rejects placed
        /// artifacts, and unloading puts contents into this partition.
        /// </summary>
        public Partition CurrentPartition { get; set; }
        /// <summary>
        /// True as soon as Modify has been called for any bonus, even if the increment clamped to 0
        /// or the template lacks that base bonus.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return _modFinalBonuses.Any();
            }
        }

        private ReadOnlyDictionary<FinalBonuses, float> readOnlyFinalBonuses = null;
        private ReadOnlyHashSet<ComponentTemplate.Flags> readOnlyProperties;
        /// <summary>
        /// Public cache field for GetAllPropertyValues; RefreshComponentsCache nulls it so the next
        /// call builds a new wrapper.
        /// </summary>
        public ReadOnlyDictionary<ComponentTemplate.Flags, int> readOnlyAllPropertyValues = null;
        /// <summary>
        /// Re-keys _components by component Flag. ToDictionary throws ArgumentException if two
        /// component templates share a flag. Both read-only caches are cleared so the getters
        /// rebuild them from the new map.
        /// </summary>
        private void RefreshComponentsCache()
        {
            _componentFlagCache = _components.ToDictionary(x => x.Key.Flag, x => x.Value);
            readOnlyProperties = null;
            readOnlyAllPropertyValues = null;
        }
        /// <summary>
        /// Set of flags built once from the cache keys and reused until the next refresh.
        /// </summary>
        public ReadOnlyHashSet<ComponentTemplate.Flags> GetAllProperties()
        {
            if (readOnlyProperties == null)
            {
                readOnlyProperties = new ReadOnlyHashSet<ComponentTemplate.Flags>(_componentFlagCache.Keys.ToHashSet());
            }
            return readOnlyProperties;
        }
        public ReadOnlyDictionary<ComponentTemplate.Flags, int> GetAllPropertyValues()
        {
            if (readOnlyAllPropertyValues == null)
            {
                readOnlyAllPropertyValues = new ReadOnlyDictionary<ComponentTemplate.Flags, int>(_componentFlagCache);
            }
            return readOnlyAllPropertyValues;
        }

        /// <summary>
        /// Adds this artifact's property flags into a caller-owned set, for gathering flags across
        /// several artifacts without building new sets.
        /// </summary>
        public void GetAllProperties(HashSet<ComponentTemplate.Flags> props)
        {
            props.UnionWith(_componentFlagCache.Keys);
        }

        public bool HasProperty(ComponentTemplate.Flags prop)
        {
            return _componentFlagCache.ContainsKey(prop);
        }

        /// <summary>
        /// Indexer lookup: throws KeyNotFoundException when the property is absent, so callers
        /// check HasProperty first or use TryGetPropertyValue.
        /// </summary>
        public int GetPropertyValue(ComponentTemplate.Flags prop)
        {
            return _componentFlagCache[prop];
        }

        /// <summary>
        /// Returns false with val 0 for an absent property; otherwise val holds the stored value.
        /// </summary>
        public bool TryGetPropertyValue(ComponentTemplate.Flags prop, out int val)
        {
            if (!_componentFlagCache.TryGetValue(prop, out val))
            {
                return false;
            }
            val = GetPropertyValue(prop);
            return true;
        }

        /// <summary>
        /// Finds the component with that flag in _components and updates both maps so they agree.
        /// First throws InvalidOperationException if the artifact has no such component, so this
        /// can only change existing properties, not add new ones.
        /// </summary>
        public void SetPropertyValue(ComponentTemplate.Flags prop, int val)
        {
            var kvp = _components.First(c => c.Key.Flag == prop);
            _components[kvp.Key] = val;
            _componentFlagCache[prop] = val;
        }

        /// <summary>
        /// Adds val to the current value, e.g. ACCUMULATION 5 adjusted by -2 becomes 3. The
        /// property must already exist. No bounds are applied, so the result can go negative.
        /// </summary>
        public void AdjustPropertyValue(ComponentTemplate.Flags prop, int val)
        {
            var old = _componentFlagCache[prop];
            SetPropertyValue(prop, val + old);
        }

        #region Container functionality

        /// <summary>
        /// Only artifacts not yet in a partition may be stored, and only in categories the template
        /// lists. A full category returns false instead of throwing, e.g. a limit of 2 with 2
        /// already stored.
        /// </summary>
        public bool TryAddToContainer(ArtifactWorldData artifact)
        {
            if (artifact.CurrentPartition != null)
            {
                throw new Exception("Artifact is already in the world. Can only store un-added artifacts. ");
            }
            if (!Template.Containers.ContainsKey(artifact.Template.PrimaryCategory))
            {
                throw new Exception("Can't store artifact " + artifact.Name + " inside a " + Name);
            }
            int max = Template.Containers[artifact.Template.PrimaryCategory];
            if (_container[artifact.Template.PrimaryCategory].Count >= max)
            {
                return false;
            }
            _container[artifact.Template.PrimaryCategory].Add(artifact);
            return true;
        }

        /// <summary>
        /// Empties every category through the per-category overload and concatenates the results;
        /// iterating a copy of the map avoids touching _container while enumerating it.
        /// </summary>
        public List<ArtifactWorldData> UnloadContainer()
        {
            if (!_container.Any())
            {
                return new List<ArtifactWorldData>();
            }
            List<ArtifactWorldData> unloaded = new List<ArtifactWorldData>();
            foreach (var kvp in _container.ToList())
            {
                unloaded.AddRange(UnloadContainer(kvp.Key));
            }
            return unloaded;
        }

        /// <summary>
        /// For each stored artifact: make it visible, add it to this artifact's current partition,
        /// and drop it from the set, iterating over a copy so removal is allowed. An unknown
        /// category throws KeyNotFoundException, and an empty one returns early without the merge.
        /// </summary>
        public List<ArtifactWorldData> UnloadContainer(ArtifactCategory.Flags cat)
        {
            if (!_container[cat].Any())
            {
                return new List<ArtifactWorldData>();
            }
            List<ArtifactWorldData> unloaded = new List<ArtifactWorldData>();
            foreach (ArtifactWorldData data in _container[cat].ToList()) {
                data.ChangeConcealment(Assets.Scripts.WorldData.Templates.Artifacts.ConcealmentState.Flags.VISIBLE);
                ArtifactData.AddNewArtifact(data, CurrentPartition, true); //Add them to the partition in map mode
                _container[cat].Remove(data);
                unloaded.Add(data);
            }

            // After everything is placed, visible artifacts in the partition are merged, so
            // returned objects may end up merged into existing stacks.
            ArtifactData.TryMergeAll(CurrentPartition, Assets.Scripts.WorldData.Templates.Artifacts.ConcealmentState.Flags.VISIBLE);
            return unloaded;


        }

        /// <summary>
        /// Returns the stored set itself, so changes the caller makes to it change this container's
        /// contents and bypass the capacity check.
        /// </summary>
        public HashSet<ArtifactWorldData> ContainedArtifacts(ArtifactCategory.Flags cat)
        {
            if (!_container.ContainsKey(cat))
            {
                throw new Exception("Artifact doesn't have " + cat + " artifacts because it's not supposed to hold them. ");
            }
            return _container[cat];
        }

        /// <summary>
        /// New set gathering every category's contents; changing it does not affect the container.
        /// </summary>
        public HashSet<ArtifactWorldData> GetAllContainedArtifacts()
        {
            return _container.Values.SelectMany(x => x).ToHashSet();
        }

        #endregion

        #region consumables


        /// <summary>
        /// Removes the artifact through ArtifactData first, then marks it destroyed.
        /// </summary>
        public void Destroy()
        {
            ArtifactData.DestroyArtifact(this);
            IsDestroyed = true;
        }

        /// <summary>
        /// Spends units from the given artifacts in order. A stack with more ACCUMULATION than
        /// still needed is reduced, a stack with less or equal is counted in full and destroyed,
        /// and an artifact without ACCUMULATION counts as one unit and is destroyed. E.g. units 5
        /// with stacks of 3 and 4: the first is destroyed (3 spent) and the second drops to 2.
        /// Dequeue throws InvalidOperationException if the list runs out first.
        /// </summary>
        public bool Consume(IEnumerable<ArtifactWorldData> consumables, int units = 1)
        {
            if (!consumables.Any())
            {
                throw new Exception("Can't consume - no consumables provided");
            }
            var q = new Queue<ArtifactWorldData>(consumables);
            int expended = 0;
            // The loop is capped at units + 1 passes; using up every pass is reported as a failure
            // below.
            int sanity = units + 1;
            while (expended < units && sanity > 0)
            {
                sanity--;
                ArtifactWorldData current = q.Dequeue();
                int toExpend = units - expended;
                if (current.HasProperty(ComponentTemplate.Flags.ACCUMULATION))
                {
                    int accumulation = current.GetPropertyValue(ComponentTemplate.Flags.ACCUMULATION);
                    if (accumulation > toExpend)
                    {
                        current.AdjustPropertyValue(ComponentTemplate.Flags.ACCUMULATION, -toExpend);
                        expended += toExpend;
                    }
                    else
                    {
                        expended += accumulation;
                        current.Destroy();

                    }
                }
                else
                {
                    expended += 1;
                    current.Destroy();
                }


            }
            if (sanity == 0)
            {
                throw new Exception("Blew a sanity check while trying to consume");
            }
            return true;
        }


        /// <summary>
        /// Checks whether the candidates together supply enough units of what this artifact
        /// consumes. A candidate must carry every required flag and adds its ACCUMULATION, or 1
        /// without it. Collection stops once enough is found, e.g. units 5 with stacks of 3 then 4
        /// returns both. Too few gives an empty list, never a partial one.
        /// </summary>
        public List<ArtifactWorldData> ConsumablesAvailable(IEnumerable<ArtifactWorldData> candidateConsumables, int units = 1)
        {
            var neededFlags = GetConsumable();
            if (!neededFlags.Any())
            {
                // Calling this on an artifact that needs no consumable is treated as a caller
                // error.
                throw new Exception("Can't try consume - artifact " + Name + " does not require a consumable"); ;
            }
            List<ArtifactWorldData> candidates = new List<ArtifactWorldData>();
            int found = 0;
            foreach (ArtifactWorldData cand in candidateConsumables)
            {

                if (neededFlags.All(prop => cand.HasProperty(prop)))
                {
                    candidates.Add(cand);
                    if (cand.HasProperty(ComponentTemplate.Flags.ACCUMULATION))
                    {
                        found += cand.GetPropertyValue(ComponentTemplate.Flags.ACCUMULATION);
                    }
                    else
                    {
                        found++;
                    }
                    if (found >= units)
                    {
                        break;
                    }
                }

            }
            if (found < units)
            {
                return new List<ArtifactWorldData>();
            }
            return candidates;

        }


        /// <summary>
        /// Same matching rule as ConsumablesAvailable but with no quantity check: returns every
        /// candidate carrying all required flags, possibly none.
        /// </summary>
        public List<ArtifactWorldData> ConsumablesAnyAvailable(IEnumerable<ArtifactWorldData> candidateConsumables)
        {
            var neededFlags = GetConsumable();
            if (!neededFlags.Any())
            {
                throw new Exception("Can't try consume - artifact " + Name + " does not require a consumable"); ;
            }
            List<ArtifactWorldData> candidates = new List<ArtifactWorldData>();
            foreach (ArtifactWorldData cand in candidateConsumables)
            {

                if (neededFlags.All(prop => cand.HasProperty(prop)))
                {
                    candidates.Add(cand);
                }

            }

            return candidates;

        }

        /// <summary>
        /// Union of the consumable flags listed by every component template of the artifact type;
        /// an empty set means nothing needs consuming. It reads the template, not this instance's
        /// properties.
        /// </summary>
        public HashSet<ComponentTemplate.Flags> GetConsumable()
        {
            return Template.GetComponentTemplates().Keys.SelectMany(cT => cT.Consumables,
                                                                    (cT, consumable) => consumable).
                                               Select(consumable => consumable.Flag).ToHashSet();
        }

        /// <summary>
        /// True if any component template lists at least one consumable.
        /// </summary>
        public bool RequiresConsumable()
        {
            return Template.GetComponentTemplates().Keys.Any(c => c.Consumables.Any());
        }

        #endregion

        /// <summary>
        /// Looks the state up through the active scenario's artifact templates; writing the field
        /// directly leaves Updated unchanged.
        /// </summary>
        public void ChangeConcealment(ConcealmentState.Flags flag)
        {
            this._concealment = DomainGameEntity.CurrentModel.ActiveSector.Scenario.Data.ArtifactTemplates.GetConcealmentState(flag);
        }

        /// <summary>
        /// If the artifact has this order as a final bonus, gets the bonus value associated. 
        /// </summary>
        /// <param name="order"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        private bool TryGetFinalBonus(OrderTemplate.Flags order, out float val)
        {
            // Maps the order to its bonus first; orders absent from OrderToBonus throw
            // KeyNotFoundException here.
            var bonus = OrderToBonus[order];
            if (TryGetFinalBonus(bonus, out val))
            {
                return true;
            }
            return false;
            
        }

        /// <summary>
        /// If the artifact has this specific final bonus, returns true and and gets the bonus value associated. 
        /// </summary>
        /// <param name="bonus"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool TryGetFinalBonus(FinalBonuses bonus, out float val)
        {
            // Bonuses are defined only by the template; an increment stored by Modify for a bonus
            // with no base value is ignored here.
            if (!Template.BaseFinalBonuses.ContainsKey(bonus))
            {
                val = 0f;
                return false;
            }
            if (!_modFinalBonuses.ContainsKey(bonus))
            {
                val = Dalrolin.Core.Maths.ClampToPercent(Template.BaseFinalBonuses[bonus]);
                return true;
            }
            // Base plus modification, e.g. base 0.6 with 0.3 added gives 0.9 before ClampToPercent
            // is applied.
            val = Dalrolin.Core.Maths.ClampToPercent(Template.BaseFinalBonuses[bonus]
                                                     + _modFinalBonuses[bonus]);
            return true;
        }

        /// <summary>
        /// Returns 0 when the template lacks the bonus, so callers that need to tell 0 from absent
        /// use HasFinalBonus or TryGetFinalBonus.
        /// </summary>
        public float GetFinalBonus(FinalBonuses bonus)
        {
            float val = 0f;
            TryGetFinalBonus(bonus, out val);
            return val;
        }

        public bool HasFinalBonus(FinalBonuses bonus)
        {
            float ignored;
            return TryGetFinalBonus(bonus, out ignored);

        }

        /// <summary>
        /// Gets an artifacts bonus based on the stats in order. If the artifact doesn't have the mandatory 
        /// stats must mention its Mandatory property here.
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public bool TryGetOrderBonus(OrderTemplate order, out float val)
        {
            float bonus;
            // A final bonus mapped from the order takes precedence over any property-based score.
            if (TryGetFinalBonus(order.Flag, out bonus))
            {
                val = bonus;
                return true;
            }
            // Every mandatory property must be present, otherwise the artifact gives no bonus for
            // this order; an empty mandatory list skips the check.
            if (order.MandatoryBonuses.Any() && !order.MandatoryBonuses.All(HasProperty))
            { //Do these if we have mandatory stats 
                val = 0f;
                return false;
            }

            
            // Sums property value / 100 times its weight, e.g. a property of 60 with weight 0.5
            // adds 0.3. Missing properties add nothing, so the result can be 0 and still return
            // true.
            float raw = 0f;
            foreach (var kvp in order.PropertyBonuses)
            {
                int current;
                if (TryGetPropertyValue(kvp.Key, out current))
                {
                    raw += (current / 100f) * kvp.Value;
                }
            }
            val = Dalrolin.Core.Maths.ClampToPercent(raw);
            return true;
        }


        /// <summary>
        /// Adds the increment to the stored modification and clamps the total to 0..1, e.g. 0.8 +
        /// 0.3 is stored as 1 and negative totals become 0. It adds an entry even when CanModify
        /// would be false, which makes IsModified true.
        /// </summary>
        public void Modify(FinalBonuses bonus, float increment)
        {
            if (!_modFinalBonuses.ContainsKey(bonus))
            {
                _modFinalBonuses.Add(bonus, 0f);
            }
            _modFinalBonuses[bonus] += increment;
            _modFinalBonuses[bonus] = _modFinalBonuses[bonus].Clamp(0f, 1f);
        }


        /// <summary>
        /// True if artifact has this final bonus already set. 
        /// </summary>
        /// <param name="bonus"></param>
        /// <returns></returns>
        public bool CanModify(FinalBonuses bonus)
        {
            // Modification only affects bonuses with a template base, so this checks the template
            // alone.
            return Template.BaseFinalBonuses.ContainsKey(bonus);
        }

        /// <summary>
        /// True if artifact has any of these final bonus already set. 
        /// </summary>
        /// <param name="bonus"></param>
        /// <returns></returns>
        public bool CanModify(IEnumerable<FinalBonuses> bonus)
        {
            // Stops at the first bonus that can be modified; an empty sequence gives false.
            foreach (FinalBonuses b in bonus)
            {
                if (CanModify(b))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Selects which values GetTooltip returns: raw properties, final bonuses, final bonuses
        /// with scaled encumbrance, or properties and bonuses together.
        /// </summary>
        public enum ScoreBreakdown
        {
            JUST_PROPERTIES, EFFECTS, EFFECTS_AND_ENCUMBRANCE, ALL
        }

        public Dictionary<string, float> GetTooltip(ScoreBreakdown breakdownStyle)
        {
            switch (breakdownStyle)
            {
                case ScoreBreakdown.JUST_PROPERTIES:
                    // Property values are divided by 100 for display, e.g. 75 becomes 0.75.
                    return _components.ToDictionary(x => x.Key.Name, x => x.Value / 100f);
                case ScoreBreakdown.EFFECTS:
                    return GetFinalBonuses(false);
                case ScoreBreakdown.EFFECTS_AND_ENCUMBRANCE:
                    return GetFinalBonuses();
                case ScoreBreakdown.ALL:
                    // Properties first, then bonuses with scaled encumbrance added on top.
                    // Dictionary.Add throws ArgumentException if a component name equals a bonus
                    // display string.
                    var dict = GetTooltip(ScoreBreakdown.JUST_PROPERTIES);
                    foreach (var kvp in GetTooltip(ScoreBreakdown.EFFECTS_AND_ENCUMBRANCE))
                    {
                        dict.Add(kvp.Key, kvp.Value);
                    }
                    return dict;
                default:
                    throw new ArgumentOutOfRangeException("breakdownStyle", breakdownStyle, null);
            }
            
        }
    }
}
