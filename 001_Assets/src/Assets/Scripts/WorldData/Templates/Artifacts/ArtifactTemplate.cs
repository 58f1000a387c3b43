/*
 * Holds the data for one kind of artifact, loaded from a database row through either the core
 * loader or the custom loader. It keeps component templates with their values, plus flag-keyed
 * caches of them for fast lookups. It also keeps concealment weights for picking a random hiding
 * state, final bonuses as fractions, body-part associations for protective gear, and sound sets.
 * The base quality level is worked out lazily from the highest bonus relevant to the category and
 * is kept until Refresh runs. CloneForCustom builds an editable custom copy that points back to
 * the template it started from.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Templates.Agents;
using Dalrolin.Data;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Templates.Artifacts
{
    #region artifact templates

    public class ArtifactTemplate : DataTemplate
    {
        private ArtifactQualityLevel _quality;
        /// <summary>
        /// The authoritative component store; the two caches below are derived from it and keyed by
        /// component flag, so two templates sharing a flag make RegisterProperty or
        /// RefreshComponentsCache throw on the duplicate key.
        /// </summary>
        private Dictionary<ComponentTemplate, int> _components = new Dictionary<ComponentTemplate, int>();

        /// <summary>
        /// HasProperty, GetProperties and GetPropertyValue read only these caches, so they reflect
        /// _components only after RegisterProperty, RefreshComponentsCache or Refresh has run.
        /// </summary>
        private HashSet<ComponentTemplate.Flags> _componentsCache = new HashSet<ComponentTemplate.Flags>();
        private Dictionary<ComponentTemplate.Flags, int> _componentsValueCache = new Dictionary<ComponentTemplate.Flags, int>();

        /// <summary>
        /// Relative weights for GetState's random draw; a state with weight 200 is picked twice as
        /// often as one with weight 100.
        /// </summary>
        private Dictionary<ConcealmentState, int> _concealmentWeights = new Dictionary<ConcealmentState, int>();
        public readonly Dictionary<Occupation, int> OccupationBonuses = new Dictionary<Occupation, int>();

        /// <summary>
        /// Values are fractions rather than percents because RegisterFinalBonus divides by 100;
        /// RefreshQuality scales them back up.
        /// </summary>
        public Dictionary<ArtifactWorldData.FinalBonuses, float> BaseFinalBonuses = new Dictionary<ArtifactWorldData.FinalBonuses, float>();

        public Dictionary<BodyPartCategory, float> BodyPartAssociation = new Dictionary<BodyPartCategory, float>();

        public Dictionary<ArtifactCategory.Flags, int> Containers = new Dictionary<ArtifactCategory.Flags, int>();

        /// <summary>
        /// Shared by all templates; GetMeleeDamage and ClearMeleeDamage treat any component with
        /// one of these flags as the melee damage component.
        /// </summary>
        public static HashSet<ComponentTemplate.Flags> MeleeDamageTypes = new HashSet<ComponentTemplate.Flags>
        {
            ComponentTemplate.Flags.BLUDGEON,
            ComponentTemplate.Flags.CUTTING,
            ComponentTemplate.Flags.PIERCING
        };

        public enum ArtifactSounds
        {
            BOILING,
            SIZZLING,

            CROWBAR_PRY,
            POWER_DRILL,
            HEAVY_HAMMER_STRIKE,
            AXE_STRIKE_WOOD,
            HAMMER_STRIKE_WOOD,
            METALLIC_TINKER,
            POWER_SAW,
            SAW_WOOD,
            KNIFE_CHOP_BOARD,
            GRINDER,
            SAW_METAL,

            HANDGUN_SHOOT,
            BOLT_RIFLE_SHOOT,
            SWORD_SWING_HIT,
            KNIFE_STAB,
            CROSSBOW_SHOOT,
            BAT_BLUDGEON,
            AUTO_RIFLE_SHOOT,
            METAL_BLUDGEON,
            CUT_SLICE_FLESH,
            SHOTGUN_SHOOT,
            FLESH_STRIKE_FLESH,
            SILENCED_SMG,
            SILENCED_PISTOL,
        }
        public HashSet<ArtifactSounds> WeaponSounds = new HashSet<ArtifactSounds>();
        public HashSet<ArtifactSounds> UtilitySounds = new HashSet<ArtifactSounds>(); 

        public string PluralName { get; internal set; }
        public bool AlwaysCaps { get; internal set; } // Used in inventory screen and use action
        public bool IsCustomisable { get; internal set; }  // Whether can be customised in the crafting station
        public bool IsCustom => CustomSourceFilename != null;

        public string PhotoFilename { get; set; } // For future background images in the authoriser

        public string CustomSourceFilename { get; set; }
        public Dictionary<string, string> CustomSpecialFlags = new Dictionary<string, string>();
        public HashSet<string> CustomWeaponSoundFiles = new HashSet<string>();
        public HashSet<string> CustomUtilitySoundFiles = new HashSet<string>();
        /// <summary>
        /// Non-custom templates are always available; a custom one is available unless the
        /// global-availability flag is present and set to something other than the on option.
        /// </summary>
        public bool IsGloballyAvailable => !IsCustom || (!CustomSpecialFlags.ContainsKey(AgentWorldData.GlobalAvailabilityKey) || CustomSpecialFlags[AgentWorldData.GlobalAvailabilityKey] == AgentWorldData.GlobalAvailabilityOptionOn);
        /// <summary>
        /// Stays -1 for core templates; custom templates overwrite it with the row's start location
        /// count.
        /// </summary>
        public int ForceStartLocationDistribution = -1;

        /// <summary>
        /// The isCustom switch picks which columns are read; the custom path also sets a
        /// concealment weight and optional sound files, which the core path leaves to other
        /// registration calls.
        /// </summary>
        public ArtifactTemplate(DataRow data, Database db, ArtifactCategory primaryCategory, bool isCustom = false) : base(data, db)
        {
            if (!isCustom)
            {
                LoadFromCoreData(data, primaryCategory);
                return;
            }
            LoadFromCustom(data, primaryCategory);
        }

        // For deep copies
        public ArtifactTemplate()
        {
            // Do Nothing
        }

        /// <summary>
        /// Does not register any concealment weight, so GetState throws for this template until
        /// RegisterConcealmentWeight has been called.
        /// </summary>
        private void LoadFromCoreData(DataRow data, ArtifactCategory primaryCategory)
        {
            PluralName = data.GetString("plural_name");
            Category = primaryCategory;
            AlwaysCaps = data.GetBool("always_caps");
            IsCustomisable = data.GetBool("customisable");
            PhotoFilename = data.GetString("photo_filename", null);
        }

        /// <summary>
        /// Custom artifacts are always customisable regardless of the row, and they get exactly one
        /// concealment state, weighted 100, so GetState always returns that state.
        /// </summary>
        private void LoadFromCustom(DataRow data, ArtifactCategory primaryCategory)
        {
            PluralName = data.GetString("plural_name");
            Category = primaryCategory;
            AlwaysCaps = data.GetBool("always_caps");
            IsCustomisable = true;
            ForceStartLocationDistribution = data.GetInt32("start_location_count");
            var concealmentState = (ConcealmentState.Flags)data.GetEnum(typeof(ConcealmentState.Flags),
                "most_likely_concealment");
            // Resolves the flag read from the row into the shared ConcealmentState object, so the
            // weight is keyed by the same instance other templates use.
            var conceal = Singleton<DataManager>.Instance.DataTemplates.ArtifactTemplates.GetConcealmentState(concealmentState);
            RegisterConcealmentWeight(conceal, 100);
            PhotoFilename = data.GetString("photo_filename", null);

            // Both sound columns are optional; a missing value leaves the matching custom sound
            // set empty.
            string utilitySoundFilename;
            if (data.TryGetString("utility_sound_filename", out utilitySoundFilename))
            {
                CustomUtilitySoundFiles.Add(utilitySoundFilename);
            }

            string weaponSoundFilename;
            if (data.TryGetString("weapon_sound_filename", out weaponSoundFilename))
            {
                CustomWeaponSoundFiles.Add(weaponSoundFilename);
            }
        }

        /// <summary>
        /// Null for templates loaded from data; CloneForCustom sets it to the first template in a
        /// clone chain, so cloning a clone still points at the original.
        /// </summary>
        public ArtifactTemplate RootTemplate { get; internal set; }

        // Determines which icon
        public ArtifactCategory Category { get; set; }

        public ArtifactCategory.Flags PrimaryCategory => Category.Flag;

        // Gets all categories this artifact contains, inferred from the list of properties
        public HashSet<ArtifactCategory.Flags> AllCategories => _components
            .Select(x => x.Key.AssociatedCategory).ToHashSet();

        #region properties

        /// <summary>
        /// Updates both caches incrementally instead of rebuilding them; registering the same
        /// template or flag twice throws. Quality is not recomputed here.
        /// </summary>
        public void RegisterProperty(ComponentTemplate prop, int val)
        {
            _components.Add(prop, val);
            _componentsCache.Add(prop.Flag);
            _componentsValueCache.Add(prop.Flag, val);
        }

        /// <summary>
        /// Refresh rebuilds both caches from the remaining components and recomputes quality.
        /// </summary>
        public void RemoveProperty(ComponentTemplate prop)
        {
            _components.Remove(prop);
            Refresh();
        }

        /// <summary>
        /// Removes only the first template found with this flag and does nothing if none has it, so
        /// no refresh happens in that case.
        /// </summary>
        public void RemoveProperty(ComponentTemplate.Flags prop)
        {
            var propObj = _components.Keys.FirstOrDefault(k => k.Flag == prop);
            if (propObj == null)
                return;
            RemoveProperty(propObj);
        }

        /// <summary>
        /// For example, a percent of 75 is stored as 0.75; registering the same bonus twice throws.
        /// </summary>
        public void RegisterFinalBonus(ArtifactWorldData.FinalBonuses bonus, int percent)
        {
            BaseFinalBonuses.Add(bonus, percent / 100f);
        }

        public void RefreshComponentsCache()
        {
            _componentsCache = _components.Select(c => c.Key.Flag).ToHashSet();
            _componentsValueCache = _components.ToDictionary(x => x.Key.Flag, x => x.Value);
        }

        public bool HasProperty(ComponentTemplate.Flags prop)
        {
            return _componentsCache.Contains(prop);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a flag that is not cached, so check HasProperty first.
        /// </summary>
        public int GetPropertyValue(ComponentTemplate.Flags prop)
        {
            return _componentsValueCache[prop];
        }

        /// <summary>
        /// Returns the live cache, not a copy, so changes made by the caller alter the template's
        /// lookups.
        /// </summary>
        public HashSet<ComponentTemplate.Flags> GetProperties()
        {
            return _componentsCache;
        }

        /// <summary>
        /// Returns the live component dictionary; edits made through it bypass both caches until
        /// RefreshComponentsCache or Refresh is called.
        /// </summary>
        public Dictionary<ComponentTemplate, int> GetComponentTemplates()
        {
            return _components;
        }

        #endregion properties

        #region body parts

        public void AssociateToBodyPart(BodyPartCategory cat, float quality)
        {
            BodyPartAssociation.Add(cat, quality);
        }

        #endregion body parts

        #region concealment states

        public void RegisterConcealmentWeight(ConcealmentState state, int weight)
        {
            _concealmentWeights.Add(state, weight);
        }

        public void ClearConcealmentWeights()
        {
            _concealmentWeights.Clear();
        }

        #endregion concealment states

        public void RegisterOccupationBonus(Occupation occ, int bonus)
        {
            OccupationBonuses.Add(occ, bonus);
        }


        public void RegisterWeaponSound(ArtifactSounds sound)
        {
            RegisterSound(sound, WeaponSounds);
        }
        public void RegisterUtilitySound(ArtifactSounds sound)
        {
            RegisterSound(sound, UtilitySounds);
        }

        private void RegisterSound(ArtifactSounds sound, HashSet<ArtifactSounds> context)
        {
            context.Add(sound);
        }

        public Dictionary<ConcealmentState, int> GetAllConcealmentStates()
        {
            // Returns a new dictionary, so callers can change the result without altering the
            // template's weights.
            return _concealmentWeights.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Draws one state with probability proportional to its weight; with weights 100 and 300,
        /// the second state is returned about three times in four.
        /// </summary>
        public ConcealmentState GetState()
        {
            // Weighted multi-gen rand.
            if (!_concealmentWeights.Any())
            {
                // This would be a fatal error, so we throw instead.
                throw new Exception("No concealment state found, which should be impossible; check data");
            }

            return NumericUtilities.RandomElementByWeight(_concealmentWeights, state => state.Value).Key;
        }

        /// <summary>
        /// Quality is computed on first use and then cached; bonuses registered afterwards are
        /// ignored until Refresh is called.
        /// </summary>
        public ArtifactQualityLevel.Flags GetBaseQuality()
        {
            if (_quality == null)
            {
                RefreshQuality();
            }
            return _quality.Flag;
        }

        /// <summary>
        /// Only bonuses listed in the category's associated bonuses count. For example, stored
        /// bonuses of 0.415 and 0.2 give ceil(41.5) = 42, and the quality level whose bounds
        /// contain 42 is chosen.
        /// </summary>
        private void RefreshQuality()
        {
            // Get the highest scoring value.
            var bonusValues = BaseFinalBonuses
                .Where(b => Category.AssociatedBonuses.Contains(b.Key))
                .OrderByDescending(b => b.Value)
                .ToList();

            // No relevant bonus falls back to the NONE level and logs the template name instead of
            // throwing.
            if (!bonusValues.Any())
            {
                _quality = Singleton<DataManager>.Instance.ArtifactQualityLevels[ArtifactQualityLevel.Flags.NONE];
                Debugging.Log($"Couldn't find a base quality for {Name}");
                return;
            }

            var highestScore = (int)Math.Ceiling(bonusValues.OrderByDescending(p => p.Value).First().Value * 100);

            // Get the revelant quality
            _quality = Singleton<DataManager>.Instance.ArtifactQualityLevels.Values.FirstOrDefault(v => v.Bounds.IsBetween(highestScore));

            // This should never happen, as an unset quality returns 0, and all bounds account for 0.
            if (_quality == null)
            {
                // Reached when the highest score falls outside every quality level's bounds.
                throw new Exception($"Can't get base quality on item {Id}: no quality level matches highest relevant property score of {highestScore}");
            }
        }

        /// <summary>
        /// Includes the internal component list; use GetReport(false) to leave it out.
        /// </summary>
        public override string ToString()
        {
            return GetReport(true);
        }

        /// <summary>
        /// Calls GetBaseQuality, so building a report can compute and cache the quality, or throw
        /// if no level matches.
        /// </summary>
        public string GetReport(bool showInternalComponents)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Name);
            sb.AppendLine(PluralName);
            sb.AppendLine(Desc);
            sb.AppendLine(Id.ToString());
            sb.AppendLine(GetBaseQuality().ToString());
            sb.AppendLine(PrimaryCategory.ToString());

            if (showInternalComponents)
            {
                sb.AppendLine(!_components.Any() ? "COMPONENTS: NONE" : "COMPONENTS:");
                foreach (var k1 in _components)
                {
                    sb.AppendLine($"- {k1.Key.Flag} = {k1.Value}");
                }
            }

            sb.AppendLine("Concealment weights");
            foreach (var k2 in _concealmentWeights)
            {
                sb.AppendLine($"- {k2.Key.Flag} = {k2.Value}");
            }
            sb.AppendLine("Bonuses");
            foreach (var k3 in BaseFinalBonuses)
            {
                // P0 formats a stored fraction as a whole percent; for example, 0.75 prints as 75
                // percent.
                sb.AppendLine($"- {k3.Key} = {k3.Value:P0}");
            }
            if (BodyPartAssociation.Any())
            {
                sb.AppendLine("Body parts");
                foreach (var k4 in BodyPartAssociation)
                {
                    sb.AppendLine("- " + k4.Key.Name + " - " + k4.Value.ToString("P"));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Refreshes the item after an unusually high number of components has been added.
        /// </summary>
        public void Refresh()
        {
            // Caches are rebuilt first so that they match _components before quality is
            // recomputed.
            RefreshComponentsCache();
            RefreshQuality();
        }

        #region Flags

        /// <summary>
        /// Sets the flag read by IsGloballyAvailable, adding the key first if it is missing; the
        /// off variant below mirrors this.
        /// </summary>
        public void SetCustomArtifactGlobalOn()
        {
            if (!CustomSpecialFlags.ContainsKey(AgentWorldData.GlobalAvailabilityKey))
            {
                CustomSpecialFlags.Add(AgentWorldData.GlobalAvailabilityKey, "");
            }
            CustomSpecialFlags[AgentWorldData.GlobalAvailabilityKey] = AgentWorldData.GlobalAvailabilityOptionOn;
        }

        public void SetCustomArtifactGlobalOff()
        {
            if (!CustomSpecialFlags.ContainsKey(AgentWorldData.GlobalAvailabilityKey))
            {
                CustomSpecialFlags.Add(AgentWorldData.GlobalAvailabilityKey, "");
            }
            CustomSpecialFlags[AgentWorldData.GlobalAvailabilityKey] = AgentWorldData.GlobalAvailabilityOptionOff;
        }

        #endregion Flags

        #region Equipment/clothing

        /// <summary>
        /// Averages the association values of the body parts mapped to this bonus; parts 0.5 and
        /// 0.3 give (0.5 + 0.3) / 2 = 0.4. A template with no matching parts returns 0.
        /// </summary>
        public float GetProtBonus(ArtifactWorldData.ProtectiveBonuses bonus)
        {
            float tot = 0;
            float count = 0;
            HashSet<BodyPartCategory.Flags> used = ArtifactWorldData.PartsToCategory[bonus].ToHashSet();
            foreach (var itt1 in BodyPartAssociation)
            {
                if (used.Contains(itt1.Key.Flag))
                {
                    tot += itt1.Value;
                    count++;
                }
            }

            // A non-positive total also returns 0, so negative association values never produce a
            // negative bonus.
            if (tot <= 0f) // If all are 0, DIV/0 error.
                return 0f;
            if (count <= 0) // I can't quite see this happening but I'd better be safe.
                return 0f;

            // Do it like this so that the result of a single entry is equal to doing it one at a time.
            return tot / count;
        }

        /// <summary>
        /// Null for anything that is not protective gear; protective gear with no body parts
        /// throws. Only bonuses with an average above zero are included.
        /// </summary>
        public Dictionary<ArtifactWorldData.ProtectiveBonuses, float> ProtectionSummary
        {
            get
            {
                if (PrimaryCategory != ArtifactCategory.Flags.PROTECTION)
                    return null;
                if (!BodyPartAssociation.Any())
                    throw new Exception("Tried to get protection summary from protective gear " + Name + ", but it doesn't have an associated body part?");
                Dictionary<ArtifactWorldData.ProtectiveBonuses, float> resDict = new Dictionary<ArtifactWorldData.ProtectiveBonuses, float>();
                foreach (var itt1 in ArtifactWorldData.PartsToCategory.Keys)
                {
                    var res = GetProtBonus(itt1);
                    if (res > 0f)
                        resDict.Add(itt1, res);
                }
                return resDict;
            }
        }

        /// <summary>
        /// Checks flags in MeleeDamageTypes order through the cache, then scans _components for the
        /// matching template; returns null when none is present.
        /// </summary>
        public ComponentTemplate GetMeleeDamage()
        {
            foreach (var itt1 in MeleeDamageTypes)
                if (HasProperty(itt1))
                    foreach (var itt2 in _components)
                        if (itt2.Key.Flag == itt1)
                            return itt2.Key;
            return null;
        }

        public void ClearMeleeDamage()
        {
            // Iterates a snapshot so entries can be removed during the loop. It edits _components
            // only, so caches and quality keep their old state until Refresh runs.
            foreach (var itt1 in _components.ToList())
                if (MeleeDamageTypes.Contains(itt1.Key.Flag))
                    _components.Remove(itt1.Key);
        }

        #endregion Equipment/clothing

        /// <summary>
        /// The copy gets Id -1 and is always customisable. OccupationBonuses, Containers,
        /// CustomSpecialFlags, custom sound files, PhotoFilename and the cached quality are not
        /// carried over, so quality is recomputed on the copy.
        /// </summary>
        public ArtifactTemplate CloneForCustom()
        {
            var copy = new ArtifactTemplate
            {
                Id = -1,
                RootTemplate = RootTemplate ?? this,
                Name = Name,
                Desc = Desc,
                PluralName = PluralName,
                AlwaysCaps = AlwaysCaps,
                Category = Category,
                IsCustomisable = true,
                _components = _components.ToDictionary(),
                _concealmentWeights = _concealmentWeights.ToDictionary(),
                BaseFinalBonuses = BaseFinalBonuses.ToDictionary(),
                WeaponSounds = WeaponSounds.ToHashSet(),
                UtilitySounds = UtilitySounds.ToHashSet(),
                ForceStartLocationDistribution = ForceStartLocationDistribution,
                BodyPartAssociation = BodyPartAssociation.ToDictionary()
            };
            // Removes the first component flagged VIRTUAL, if any; when none exists, this call
            // skips its own refresh.
            copy.RemoveProperty(ComponentTemplate.Flags.VIRTUAL);
            // Needed even after the removal because the copy's caches start empty from its field
            // initializers and must be rebuilt from the copied components.
            copy.Refresh();
            return copy;
        }
    }

    #endregion artifact templates
}
