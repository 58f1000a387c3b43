/*
 * Holds an agent's names and portrait file references, letting a missing first name fall back to
 * the second name.
 */
namespace Assets.Scripts.WorldData.Agents
{
    public class IdentityData
    {
        public string RawFirstName { get { return _firstName; } }
        private readonly AgentWorldData _agent;

        private string _firstName;
        /// <summary>
        /// An unset first name reads back as SecondName; RawFirstName still exposes the null.
        /// </summary>
        public string FirstName { get { return _firstName ?? SecondName; } set { _firstName = value; } }
        public string SecondName { get; set; }
        /// <summary>
        /// With "Ann" and "Lee" this gives "Ann Lee"; with no first name it gives "Lee", not "Lee
        /// Lee".
        /// </summary>
        public string FullName { get { return _firstName != null ? FirstName + " " + SecondName : SecondName; } }

        public string PortraitFileName { get; set; }
        public string CustomPortraitDataFile { get; set; }

        public IdentityData(AgentWorldData agent)
        {
            _agent = agent;
        }
    }
}
