using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Agents
{
    /// <summary>
    /// A person in the world: who they are (Identity), their make-up (Personal), their condition
    /// (Status), what they carry (Inventory) and where they are (Place). Survivors also have the
    /// player's controller.
    /// </summary>
    public class AgentWorldData : WorldData, IHashable
    {
        /// <summary>
        /// Custom content (agents, groups, occupations, artifacts) keeps its global availability
        /// under this key of its special flags.
        /// </summary>
        public const string GlobalAvailabilityKey = "GLOBAL_AVAILABILITY";
        public const string GlobalAvailabilityOptionOn = "ON";
        public const string GlobalAvailabilityOptionOff = "OFF";

        /// <summary>
        /// Whether a custom agent may be drawn from the pool into any game, or only comes in
        /// through a custom group.
        /// </summary>
        public enum PoolAvailabilities
        {
            ALWAYS,
            GROUPS_ONLY
        }

        public IdentityData Identity { get; private set; }
        public PersonalData Personal { get; private set; }
        public StatusData Status { get; private set; }
        public InventoryData Inventory { get; private set; }
        public MovementData Place { get; private set; }

        public AgentTemplate Template { get; private set; }
        public PlayerController Controller { get; private set; }

        /// <summary>
        /// The id of the custom agent's database row; -1 for an agent that never came from one.
        /// </summary>
        public long DbRef = -1;
        public string CustomDataPackFile { get; set; }
        public PoolAvailabilities PoolAvailability { get; set; }

        private readonly AgentTemplateManager _templates;

        public AgentWorldData(AgentTemplateManager templates)
        {
            _templates = templates;
            Template = templates.SurvivorTemplate;
            Identity = new IdentityData(this);
            Personal = new PersonalData(this, templates);
            Status = new StatusData(this, templates);
            Inventory = new InventoryData(this);
            Place = new MovementData(this);
        }

        /// <summary>
        /// Built from the full name, so it stays the same across saving and loading as long as the
        /// name does.
        /// </summary>
        public ulong Hash
        {
            get { return Hash64.Start().Hash("AgentWorldData").Hash(Identity.FullName ?? string.Empty).Value; }
        }

        /// <summary>
        /// A fresh agent with this one's identity and make-up, for putting a custom or pooled agent
        /// into a game. Status, inventory, place and controller start new; a forced prejudice
        /// points at another agent and is left for the caller to re-link.
        /// </summary>
        public AgentWorldData CloneAgent()
        {
            var clone = new AgentWorldData(_templates)
            {
                DbRef = DbRef,
                CustomDataPackFile = CustomDataPackFile,
                PoolAvailability = PoolAvailability
            };
            clone.Identity.FirstName = Identity.RawFirstName;
            clone.Identity.SecondName = Identity.SecondName;
            clone.Identity.PortraitFileName = Identity.PortraitFileName;
            clone.Identity.CustomPortraitDataFile = Identity.CustomPortraitDataFile;

            clone.Personal.SetGender(Personal.Gender);
            clone.Personal.Occupation = Personal.Occupation;
            clone.Personal.Wealth = Personal.Wealth;
            clone.Personal.Sexuality = Personal.Sexuality;
            clone.Personal.Appearance = Personal.Appearance;
            clone.Personal.Education = Personal.Education;
            // The age group setter would roll a new age; the clone keeps this one's.
            clone.Personal.AgeGroup = Personal.AgeGroup;
            clone.Personal.Age = Personal.Age;
            clone.Personal.Prejudice = Personal.Prejudice;
            foreach (var vawg in Personal.GetBaseVawg())
                clone.Personal.SetBaseVawg(vawg.Key, vawg.Value);
            return clone;
        }

        /// <summary>
        /// Called by the controller as it registers the survivor; from then on the survivor's
        /// modifiers expire with the phases.
        /// </summary>
        public void SetController(PlayerController controller)
        {
            Controller = controller;
            Status.Modifiers.RegisterOnListener();
        }

        public void RemoveFromController()
        {
            Controller = null;
            Status.Modifiers.DeregisterOnListener();
        }

        public override string ToString()
        {
            return Identity.FullName + " (" + Status + ")";
        }
    }
}
