/*
 * Edits one artifact template and saves it as a custom artifact. The constructor fixes the
 * template being worked on, either a copy of the base or the base itself, and every Customise,
 * Set, Add and Clear call writes straight into it. Bonus edits are checked against a per-category
 * table from GetCustomisableBonuses, and melee damage edits first check the combat and sniping
 * bonuses already present. SaveCustomArtifact can still change the template before passing it to
 * the DataManager singleton, so any save or delete goes through that shared manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Agents {
    public class CustomArtifactCreator {

        public Templates.ModuleTemplates DataTemplates {
            get {
                return Singleton<DataManager>.Instance.DataTemplates;
            }
        }

        /// <summary>
        /// Builds the list in two passes: it first drops templates whose primary category is
        /// furniture, generator, ammunition, ingredient, special or none, then keeps only those
        /// flagged IsCustomisable. Since every survivor is customisable, the descending
        /// IsCustomisable sort key ties and the list is in effect ordered by Name. A fresh list is
        /// built on each read.
        /// </summary>
        public static List<ArtifactTemplate> ModifiableTemplates {
            get {
                return (from t in (from ArtifactTemplate t in Singleton<DataManager>.Instance.DataTemplates.ArtifactTemplates.GetAllTemplates().Cast<ArtifactTemplate>()
                                   where t.PrimaryCategory != ArtifactCategory.Flags.FURNITURE
                                   where t.PrimaryCategory != ArtifactCategory.Flags.GENERATOR
                                   where t.PrimaryCategory != ArtifactCategory.Flags.AMMUNITION
                                   where t.PrimaryCategory != ArtifactCategory.Flags.INGREDIENT
                                   where t.PrimaryCategory != ArtifactCategory.Flags.SPECIAL
                                   where t.PrimaryCategory != ArtifactCategory.Flags.NONE
                                   select new {
                                       t,
                                       canShow = t.IsCustomisable
                                   })
                        where t.canShow
                        orderby t.t.IsCustomisable descending, t.t.Name
                        select t.t).ToList();
            }
        }

        public ArtifactTemplate ArtifactInProgress { get; private set; }

        /// <summary>
        /// With clone true all edits go to the copy from CloneForCustom; with clone false they
        /// change the passed template itself.
        /// </summary>
        public CustomArtifactCreator(ArtifactTemplate baseTemplate, bool clone = true) {
            ArtifactInProgress = clone ? baseTemplate.CloneForCustom() : baseTemplate;
        }

        public void CustomiseName(string name, string pluralName) {
            ArtifactInProgress.Name = name;
            ArtifactInProgress.PluralName = pluralName;
        }

        public void CustomiseDescription(string desc) {
            ArtifactInProgress.Desc = desc;
        }

        public void CustomiseCategory(ArtifactCategory category) {
            ArtifactInProgress.Category = category;
        }

        /// <summary>
        /// Clears every existing concealment weight first, so the chosen state ends up as the only
        /// entry, at weight 100.
        /// </summary>
        public void CustomiseConcealment(ConcealmentState concealment) {
            ArtifactInProgress.ClearConcealmentWeights();
            ArtifactInProgress.RegisterConcealmentWeight(concealment, 100);
        }

        /// <summary>
        /// Clearing first keeps at most one custom utility sound file on the template; the weapon
        /// sound method below works the same way.
        /// </summary>
        public void AddCustomUtilitySound(string filename) {
            ClearCustomUtilitySound();
            ArtifactInProgress.CustomUtilitySoundFiles.Add(filename);
        }

        public void AddCustomWeaponSound(string filename) {
            ClearCustomWeaponSound();
            ArtifactInProgress.CustomWeaponSoundFiles.Add(filename);
        }

        public void ClearCustomUtilitySound() {
            ArtifactInProgress.CustomUtilitySoundFiles.Clear();
        }

        public void ClearCustomWeaponSound() {
            ArtifactInProgress.CustomWeaponSoundFiles.Clear();
        }

        public Dictionary<ArtifactWorldData.ProtectiveBonuses, float> GetProtectionBonuses() {
            return ArtifactInProgress.ProtectionSummary;
        }

        /// <summary>
        /// Only protection gear may take a bonus. One protective area maps to several body part
        /// flags through PartsToCategory, and each matching body part category gets the same value.
        /// A missing category is added at 0 and then overwritten, so the method both inserts and
        /// updates.
        /// </summary>
        public void SetProtectionBonus(ArtifactWorldData.ProtectiveBonuses area, float bonus) {
            if (ArtifactInProgress.PrimaryCategory != ArtifactCategory.Flags.PROTECTION) {
                throw new Exception("Can't set protection bonus on " + ArtifactInProgress.Name + " - must be a protection gear template");
            }
            foreach (BodyPartCategory.Flags f in ArtifactWorldData.PartsToCategory[area]) {
                BodyPartCategory c = DataTemplates.AgentTemplateManager.GetBodyPartCategory(f);
                if (!ArtifactInProgress.BodyPartAssociation.ContainsKey(c)) {
                    ArtifactInProgress.BodyPartAssociation.Add(c, 0.0f);
                }
                ArtifactInProgress.BodyPartAssociation[c] = bonus;
            }
        }

        /// <summary>
        /// Removes the association for every body part category tied to the area; categories that
        /// were never set are skipped without error.
        /// </summary>
        public void RemoveProtectionBonus(ArtifactWorldData.ProtectiveBonuses area) {
            foreach (BodyPartCategory.Flags f in ArtifactWorldData.PartsToCategory[area]) {
                ArtifactInProgress.BodyPartAssociation.Remove(DataTemplates.AgentTemplateManager.GetBodyPartCategory(f));
            }
        }

        /// <summary>
        /// The value is a whole percentage, stored as value / 100, so 25 becomes 0.25. For a value
        /// of zero or less, a bonus whose table minimum is 0 is removed altogether. A bonus with a
        /// positive minimum is instead raised to that minimum: encumbrance has 0.01, so
        /// Math.Ceiling(100 * 0.01) gives 1 and 0.01 is stored. Bonuses missing from the category's
        /// table throw.
        /// </summary>
        public void CustomiseBonus(ArtifactWorldData.FinalBonuses b, int value) {
            Dictionary<ArtifactWorldData.FinalBonuses, float> customisables = GetCustomisableBonuses();
            if (!customisables.ContainsKey(b)) {
                throw new Exception("Can't customise the bonus " + b + " on " + ArtifactInProgress.Name);
            }
            if (value <= 0) {
                if (customisables[b] <= 0) {
                    ArtifactInProgress.BaseFinalBonuses.Remove(b);
                    return;
                }
                value = (int) Math.Ceiling(100.0f * customisables[b]);
            }
            if (!ArtifactInProgress.BaseFinalBonuses.ContainsKey(b)) {
                ArtifactInProgress.BaseFinalBonuses.Add(b, 0.0f);
            }
            ArtifactInProgress.BaseFinalBonuses[b] = value / 100.0f;
        }

        /// <summary>
        /// The true argument makes any call to this method a compile error, not just a warning.
        /// </summary>
        [Obsolete("Use SetProtectionBonus instead", true)]
        public void CustomiseBodyProtection(BodyPartCategory bPart, float value) {
            ArtifactInProgress.BodyPartAssociation.Add(bPart, value);
        }

        public void SetStartLocationCount(int count) {
            ArtifactInProgress.ForceStartLocationDistribution = count;
        }

        /// <summary>
        /// -1 is the value written here to remove the forced start location count set by
        /// SetStartLocationCount.
        /// </summary>
        public void RemoveStartLocationCount() {
            ArtifactInProgress.ForceStartLocationDistribution = -1;
        }

        /// <summary>
        /// A null damage type clears melee damage and returns before any check runs. Otherwise the
        /// item must have a combat bonus, must not have a sniping bonus, and the component must be
        /// one of MeleeDamageTypes. If the item already has any melee type, replace decides whether
        /// that type is cleared or an exception is thrown. The component is then removed,
        /// registered at weight 100 and the component cache refreshed, so later reads see the new
        /// type.
        /// </summary>
        public void CustomiseMeleeDamageType(ComponentTemplate damageType, bool replace) {
            if (damageType == null) {
                ClearMeleeDamage();
                return;
            }
            if (!ArtifactInProgress.BaseFinalBonuses.ContainsKey(ArtifactWorldData.FinalBonuses.COMBAT)) {
                throw new Exception("Can't customise melee damage - not a combat item");
            }
            if (ArtifactInProgress.BaseFinalBonuses.ContainsKey(ArtifactWorldData.FinalBonuses.SNIPING)) {
                throw new Exception("Can't customise melee damage - item is a ranged weapon");
            }
            if (!ArtifactTemplate.MeleeDamageTypes.Contains(damageType.Flag)) {
                throw new Exception("Can't customise melee damage - " + damageType.Flag + " is not a registered melee damage component");
            }
            if (ArtifactTemplate.MeleeDamageTypes.Any(ArtifactInProgress.HasProperty)) {
                if (replace) {
                    ClearMeleeDamage();
                }
                else {
                    throw new Exception("Can't register damage type - damage type already assigned. Use replace=true, or manually remove first");
                }
            }
            ArtifactInProgress.RemoveProperty(damageType);
            ArtifactInProgress.RegisterProperty(damageType, 100);
            ArtifactInProgress.RefreshComponentsCache();
        }

        /// <summary>
        /// Maps each bonus that may be edited to the minimum CustomiseBonus accepts. A minimum of 0
        /// means a zero or negative input deletes that bonus, and 0.01 means the input is raised to
        /// 1%. Weapons with a sniping bonus are treated as ranged and also get sniping. Categories
        /// other than protection, tool and weapon get null.
        /// </summary>
        public Dictionary<ArtifactWorldData.FinalBonuses, float> GetCustomisableBonuses() {
            if (ArtifactInProgress.PrimaryCategory == ArtifactCategory.Flags.PROTECTION) {
                return new Dictionary<ArtifactWorldData.FinalBonuses, float> {
                    {ArtifactWorldData.FinalBonuses.ENCUMBRANCE, 0.01f}
                };
            }
            if (ArtifactInProgress.PrimaryCategory == ArtifactCategory.Flags.TOOL) {
                return new Dictionary<ArtifactWorldData.FinalBonuses, float> {
                    {ArtifactWorldData.FinalBonuses.ENCUMBRANCE, 0.01f},
                    {ArtifactWorldData.FinalBonuses.COMBAT, 0.00f},
                    {ArtifactWorldData.FinalBonuses.CLEANING, 0.00f},
                    {ArtifactWorldData.FinalBonuses.COOKING, 0.00f},
                    {ArtifactWorldData.FinalBonuses.MODIFY, 0.00f},
                    {ArtifactWorldData.FinalBonuses.TRAPS, 0.00f},
                    {ArtifactWorldData.FinalBonuses.BARRICADE, 0.00f},
                    {ArtifactWorldData.FinalBonuses.SEARCHING, 0.00f},
                    {ArtifactWorldData.FinalBonuses.SPOTTING, 0.00f},
                    {ArtifactWorldData.FinalBonuses.INVESTIGATE, 0.00f},
                    {ArtifactWorldData.FinalBonuses.BREACHING, 0.00f},
                    {ArtifactWorldData.FinalBonuses.QUIETNESS, 0.01f}
                };
            }
            if (ArtifactInProgress.PrimaryCategory == ArtifactCategory.Flags.WEAPON) {
                if (ArtifactInProgress.BaseFinalBonuses.ContainsKey(ArtifactWorldData.FinalBonuses.SNIPING)) {
                    return new Dictionary<ArtifactWorldData.FinalBonuses, float> {
                        {ArtifactWorldData.FinalBonuses.ENCUMBRANCE, 0.01f},
                        {ArtifactWorldData.FinalBonuses.QUIETNESS, 0.01f},
                        {ArtifactWorldData.FinalBonuses.SNIPING, 0.01f},
                        {ArtifactWorldData.FinalBonuses.COMBAT, 0.01f}
                    };
                }
                else {
                    return new Dictionary<ArtifactWorldData.FinalBonuses, float> {
                        {ArtifactWorldData.FinalBonuses.ENCUMBRANCE, 0.01f},
                        {ArtifactWorldData.FinalBonuses.QUIETNESS, 0.01f},
                        {ArtifactWorldData.FinalBonuses.COMBAT, 0.01f},
                    };
                }
            }
            return null;
        }

        public ComponentTemplate GetMeleeDamage() {
            return ArtifactInProgress.GetMeleeDamage();
        }

        public void ClearMeleeDamage() {
            ArtifactInProgress.ClearMeleeDamage();
        }

        public void SetGlobalAvailableOn() {
            ArtifactInProgress.SetCustomArtifactGlobalOn();
        }

        public void SetGlobalAvailableOff() {
            ArtifactInProgress.SetCustomArtifactGlobalOff();
        }

        /// <summary>
        /// A non-weapon item with a combat bonus but no melee damage type gets cutting damage
        /// before saving, with replace true. Weapons are left as they are.
        /// </summary>
        public void SaveCustomArtifact() {
            if (ArtifactInProgress.PrimaryCategory != ArtifactCategory.Flags.WEAPON &&
                ArtifactInProgress.BaseFinalBonuses.ContainsKey(ArtifactWorldData.FinalBonuses.COMBAT) && // Must register as a combat item 
                GetMeleeDamage() == null) { // Player didn't provide damage type
                CustomiseMeleeDamageType(DataTemplates.ArtifactTemplates.GetComponentPropertyByFlag(ComponentTemplate.Flags.CUTTING), true);
            }
            Singleton<DataManager>.Instance.SaveCustomArtifact(ArtifactInProgress);
        }

        public void DeleteCustomArtifact() {
            Singleton<DataManager>.Instance.DeleteArtifact(ArtifactInProgress);
        }
    }
}
