/*
 * Edits one occupation and saves it as a custom occupation, in the same way as the artifact
 * creator. The static properties supply the lists an editor needs (occupations, biases, orders)
 * straight from the DataManager singleton's templates. Instance methods write into
 * OccupationInProgress, and save or delete hand it to the same manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Misc;
using Dalrolin.Data;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Agents {
    public class CustomOccupationCreator {

        public ModuleTemplates DataTemplates {
            get {
                return Singleton<DataManager>.Instance.DataTemplates;
            }
        }

        /// <summary>
        /// Only occupations that are not IsModifiable, that is, the built-in set.
        /// </summary>
        public static List<Occupation> CoreOccupations {
            get {
                return (from t in Singleton<DataManager>.Instance.DataTemplates.AgentTemplateManager.GetAllOccupations()
                        where !t.IsModifiable
                        select t).ToList();
            }
        }

        /// <summary>
        /// Returns every occupation with no filter, so core occupations appear here as well.
        /// </summary>
        public static List<Occupation> ModifiableTemplates {
            get {
                return (from t in Singleton<DataManager>.Instance.DataTemplates.AgentTemplateManager.GetAllOccupations() select t).ToList();
            }
        }

        public static List<Bias> Biases {
            get {
                return (from t in Singleton<DataManager>.Instance.DataTemplates.MiscTemplates.GetBiases() select t).ToList();
            }
        }

        public static List<OrderTemplate> Orders {
            get {
                return (from OrderTemplate t in Singleton<DataManager>.Instance.DataTemplates.OrderTemplateManager.GetAllTemplates() select t).ToList();
            }
        }

        public Occupation OccupationInProgress { get; private set; }

        /// <summary>
        /// With clone false, edits change the passed occupation directly instead of a
        /// CloneForCustom copy.
        /// </summary>
        public CustomOccupationCreator(Occupation baseTemplate, bool clone = true) {
            OccupationInProgress = clone ? baseTemplate.CloneForCustom() : baseTemplate;
        }

        public void CustomiseName(string name, string pluralName) {
            OccupationInProgress.Name = name;
            OccupationInProgress.PluralName = pluralName;
        }

        public void CustomiseDescription(string desc) {
            OccupationInProgress.Desc = desc;
        }

        /// <summary>
        /// Display labels for the three bias levels, with no bias shown as the middle level.
        /// </summary>
        public static Dictionary<Bias.Flags, string> BiasLabels = new Dictionary<Bias.Flags, string> {
            {Bias.Flags.NEGATIVE, "LOW"},
            {Bias.Flags.NONE, "MED"},
            {Bias.Flags.POSITIVE, "HIGH"}
        };

        /// <summary>
        /// Sets the bias this occupation has for the given order; the work is done by the
        /// occupation itself.
        /// </summary>
        public void CustomiseOrderBias(OrderTemplate order, Bias bias) {
            OccupationInProgress.CustomiseOrderBias(order, bias);
        }

        public void SetGlobalAvailableOn() {
            OccupationInProgress.SetCustomOccupationGlobalOn();
        }

        public void SetGlobalAvailableOff() {
            OccupationInProgress.SetCustomOccupationGlobalOff();
        }

        public void SaveOccupation() {
            Singleton<DataManager>.Instance.SaveCustomOccupation(OccupationInProgress);
        }

        public void DeleteCustomOccupation() {
            Singleton<DataManager>.Instance.DeleteOccupation(OccupationInProgress);
        }
    }
}
