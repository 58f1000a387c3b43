/*
 * Keeps one custom survivor in AgentInProgress, set by the constructor or by CreateBlankAgent or
 * CreateRandomAgent. The Get methods list the choices from the core templates of the DataManager
 * singleton. The Set methods write the chosen option straight into the agent's Identity or
 * Personal data, so they need an agent in progress first. SaveCustomAgent stores whichever agent
 * it is given, and DeleteCustomAgent removes the one in progress, both through the DataManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Agents {
    /// <summary>
    /// Edits one custom survivor in place; changes are stored only by SaveCustomAgent. Options
    /// come from the core templates.
    /// </summary>
    public class CustomAgentCreator {

        /// <summary>
        /// Read from the singleton on every call, so the lists follow whatever templates the
        /// DataManager holds at that moment rather than those present at construction.
        /// </summary>
        public ModuleTemplates DataTemplates {
            get {
                return Singleton<DataManager>.Instance.DataTemplates;
            }
        }

        private AgentTemplateManager Templates {
            get { return DataTemplates.AgentTemplateManager; }
        }

        /// <summary>
        /// Null after the parameterless constructor until one of the Create methods runs; every
        /// method that edits the agent relies on it being set.
        /// </summary>
        public AgentWorldData AgentInProgress { get; private set; }

        /// <summary>
        /// Starts with no agent; CreateBlankAgent or CreateRandomAgent makes one.
        /// </summary>
        public CustomAgentCreator() { }

        public CustomAgentCreator(AgentWorldData agent) {
            AgentInProgress = agent;
        }

        /// <summary>
        /// An unnamed agent holding the first option of every list, so each choice has a value to
        /// show.
        /// </summary>
        public void CreateBlankAgent() {
            AgentInProgress = new AgentWorldData(Templates);
            // NONE is skipped so the blank agent gets a real gender; First throws when the list is
            // empty or holds only NONE.
            AgentInProgress.Personal.SetGender(GetGenderDemographics().First(g => g.Flag != GenderDemographic.Flags.NONE));
            // Each First here throws on an empty list, so the core templates must offer at least
            // one occupation and one option of every demographic used below.
            AgentGroupBuilder.AssignOccupation(AgentInProgress, GetOccupations().First());
            AgentInProgress.Personal.AgeGroup = GetAgeDemographics().First();
            AgentInProgress.Personal.Wealth = GetWealthDemographics().First();
            AgentInProgress.Personal.Sexuality = GetSexualityDemographics().First();
            AgentInProgress.Personal.Education = GetEducationDemographics().First();
            AgentInProgress.Personal.Appearance = GetAncestryDemographics().First();
        }

        /// <summary>
        /// A generated agent, named apart from the custom agents that exist, with a random core
        /// occupation and perhaps a prejudice.
        /// </summary>
        public void CreateRandomAgent() {
            AgentInProgress = new AgentWorldData(Templates);
            AgentGroupBuilder.AssignGender(AgentInProgress);
            // The custom agents' first and second names go into two separate sets, so a first name
            // is only compared with other first names and a second name with other second names.
            var existing = Templates.GetCustomAgents();
            AgentInProgress.Template.AssignName(AgentInProgress,
                existing.Select(a => a.Identity.FirstName).ToHashSet(),
                existing.Select(a => a.Identity.SecondName).ToHashSet());
            // The occupation is drawn from the same list the editor offers, so a random agent
            // never gets an occupation the editor could not show.
            AgentGroupBuilder.AssignOccupation(AgentInProgress, GetOccupations().Random());
            AgentGroupBuilder.AssignMiscDemographics(AgentInProgress);
            AgentGroupBuilder.AssignPrejudice(AgentInProgress);
        }

        public List<Occupation> GetOccupations() {
            return Templates.GetCoreOccupations(true);
        }

        public List<AgeDemographic> GetAgeDemographics() {
            return Templates.GetDemographic<AgeDemographic>();
        }

        public List<WealthDemographic> GetWealthDemographics() {
            return Templates.GetDemographic<WealthDemographic>();
        }

        public List<SexualityDemographic> GetSexualityDemographics() {
            return Templates.GetDemographic<SexualityDemographic>();
        }

        public List<EducationDemographic> GetEducationDemographics() {
            return Templates.GetDemographic<EducationDemographic>();
        }

        public List<GenderDemographic> GetGenderDemographics() {
            return Templates.GetDemographic<GenderDemographic>();
        }

        /// <summary>
        /// The editor offers ancestry through the appearance groups, which decide the portrait.
        /// </summary>
        public List<AppearanceDemographic> GetAncestryDemographics() {
            return Templates.GetDemographic<AppearanceDemographic>();
        }

        /// <summary>
        /// The prejudices the agent's own demographics allow it to hold.
        /// </summary>
        public List<Prejudice> GetPrejudices() {
            // With no agent in progress the set stays empty, but the filter below then lets every
            // prejudice through.
            var demographics = AgentInProgress != null ? AgentInProgress.Personal.Demographics : new HashSet<Demographic>();
            // For example, a prejudice whose HolderDemographic is a wealth group is offered only
            // while that group is among the agent's current demographics.
            return Templates.GetPrejudices().Where(p => AgentInProgress == null || demographics.Contains(p.HolderDemographic)).ToList();
        }

        public void SetFirstName(string name) {
            AgentInProgress.Identity.FirstName = name;
        }

        public void SetSecondName(string name) {
            AgentInProgress.Identity.SecondName = name;
        }

        /// <summary>
        /// The attributes are rolled again from the new occupation's biases.
        /// </summary>
        public void SetOccupation(Occupation occupation) {
            AgentGroupBuilder.AssignOccupation(AgentInProgress, occupation);
        }

        public void SetDemographic(Demographic demographic) {
            var personal = AgentInProgress.Personal;
            // The cast in each case follows the category, so a demographic whose category does not
            // match its type fails the cast. Categories a custom agent does not hold reach the
            // default and throw.
            switch (demographic.Category) {
                case Demographic.Categories.GENDER:
                    personal.SetGender((GenderDemographic) demographic);
                    break;
                case Demographic.Categories.AGE_GROUP:
                    personal.AgeGroup = (AgeDemographic) demographic;
                    break;
                case Demographic.Categories.WEALTH:
                    personal.Wealth = (WealthDemographic) demographic;
                    break;
                case Demographic.Categories.SEXUALITY:
                    personal.Sexuality = (SexualityDemographic) demographic;
                    break;
                case Demographic.Categories.EDUCATION:
                    personal.Education = (EducationDemographic) demographic;
                    break;
                case Demographic.Categories.APPEARANCE:
                    personal.Appearance = (AppearanceDemographic) demographic;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("demographic", demographic.Category, "Custom agents don't hold this demographic");
            }
        }

        /// <summary>
        /// Null clears the prejudice, leaving one to be drawn in game.
        /// </summary>
        public void SetPrejudice(Prejudice prejudice) {
            AgentInProgress.Personal.Prejudice = prejudice;
        }

        public void SetPoolAvailability(AgentWorldData.PoolAvailabilities availability) {
            AgentInProgress.PoolAvailability = availability;
        }

        public void SaveCustomAgent(AgentWorldData agent) {
            // This saves the agent passed in, which need not be AgentInProgress, so the caller
            // decides which agent is stored.
            Singleton<DataManager>.Instance.SaveCustomAgent(agent);
        }

        public void DeleteCustomAgent() {
            // The agent is deleted through the DataManager, but AgentInProgress still refers to it
            // afterwards, so callers should not keep editing it.
            Singleton<DataManager>.Instance.DeleteAgent(AgentInProgress);
        }
    }
}
