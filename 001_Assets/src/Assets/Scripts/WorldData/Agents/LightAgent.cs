/*
 * Keeps a small record of an agent: names, gender, creation time and keyed text values. It can be
 * built from explicit values, from a live agent or from a database row. Every constructor funnels
 * through Initialise, which fills a missing creation time with the current game world time.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Agents
{
    public abstract partial class LightAgent
    {
        public string FirstName { get; private set; }
        public string SecondName { get; private set; }
        public GenderDemographic.Flags Gender { get; private set; }

        public DateTime CreationTime { get; private set; }

        private readonly Dictionary<SpecialValues, string> _specialData = new Dictionary<SpecialValues, string>(); 

        /// <summary>
        /// Stays 0 unless set; the row constructor reads it from the "id" column.
        /// </summary>
        public long DbRef = 0; // because it's easier to do this than futz about with casting when making DB

        protected LightAgent(string firstName, string secondName, GenderDemographic.Flags gender, DateTime? creationTime)
        {
            Initialise(firstName, secondName, gender, creationTime);
        }

        protected LightAgent(AgentWorldData agent, DateTime? creationTime)
        {
            // Identity.FirstName is read through its property, so an agent with no first name
            // records its second name here too.
            Initialise(agent.Identity.FirstName, agent.Identity.SecondName, agent.Personal.Gender.Flag, creationTime);
        }

        protected LightAgent(System.Data.DataRow r)
        {
            DbRef = r.GetInt32("id");
            string firstName; r.TryGetString("first_name", out firstName);
            string secondName; r.TryGetString("second_name", out secondName);
            var creationTime = r.GetDateTime("creation_time");
            // Gender is read from the "gender" column as a GenderDemographic.Flags enum value.
            var gender = (GenderDemographic.Flags) r.GetEnum(typeof(GenderDemographic.Flags), "gender");
            Initialise(firstName, secondName, gender, creationTime);
        }

        private void Initialise(string firstName, string secondName, GenderDemographic.Flags gender, DateTime? creationTime)
        {
            FirstName = firstName;
            SecondName = secondName;
            Gender = gender;
            // A null creation time means "now" in game time, not real time.
            CreationTime = creationTime ?? TimeManager.GameWorldTime;
        }

        public void LogSpecialData(SpecialValues key, string val)
        {
            // A later call with the same key overwrites the earlier value.
            if (!_specialData.ContainsKey(key)) _specialData.Add(key, string.Empty);
            _specialData[key] = val;
        }

        public Dictionary<SpecialValues, string> GetSpecialData()
        {
            return _specialData.ToDictionary();
        }
    }
}
