/*
 * Holds the global flags of a world model in one dictionary keyed by flag name, where the names of
 * the CoreFlags values are reserved for core flags. Register and RegisterCoreFlag enforce that
 * split and reject a name that is already present, so each name maps to one flag at a time.
 * Replacing a flag therefore takes DeleteFlag followed by a new registration. The enum-based
 * lookups turn a CoreFlags value into its name and then use the string path, and the typed getters
 * cast the stored flag to the requested generic form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Artifacts;

namespace Assets.Scripts.WorldData.GlobalFlags
{
	public class GlobalData
	{
        /// <summary>
        /// Each value's name, taken through ToString, is the registry key of its core flag, so
        /// renaming a value changes the key its flag is stored and found under.
        /// </summary>
        public enum CoreFlags
        {
            DEBUG,
            INVULNERABLE_LOCATIONS,
            TARGET_LOCATION,
            TARGET_LOCATIONS,

            DILEMMA_TRADER_DEAD,
            HELPED_SAMARITAN,
            ESCAPED_PRISONER_HAPPY,
            PRISONER_TRAP_HERE,
            TARGET_DATETIME,
            RADIO_FREQUENCY,

            MOB_TARGET,
            MOB_ATTEMPTS,
            MOB_FINISHED,
            SCAVENGER_ARRIVAL_WINDOW,
            SCAVENGER_LOCATION,
            AMBUSH_MILITARY_1,
            AMBUSH_MILITARY_2,
            AMBUSH_MILITARY_3,
            AMBUSH_MILITARY_KILLED,
            AMBUSH_MILITARY_FINISHED_PATROL,

            DID_HUNTER_DIE,
            EXIT_LOCATION,

            SCAVENGER_ARRIVAL_DATE,
            ENGINE_PART_1,
            ENGINE_PART_2,
            ENGINE_PART_3,
            ENGINE_PART_4,
            ENGINE_PART_5,
            BOMBARD_DATE_1,
            BOMBARD_DATE_2,
            BOMBARD_DATE_3,
            BOMBARD_DATE_4,
            BOMBARD_DATE_5,
            FLARE_LOCATION,

            HIDDEN_SURVIVORS_PLACED,
            BLOCKED_NAMES_FROM_POOL
        }

        /// <summary>
        /// Each key equals the flag's Name at the time it was registered.
        /// </summary>
        private readonly Dictionary<string, GlobalFlag> _allFlags = new Dictionary<string, GlobalFlag>();

        private Domain Domain { get; set; }

        public GlobalData(Domain domain)
		{
            this.Domain = domain;
        }

        /// <summary>
        /// Registers a non-core custom flag.
        /// These two cannot have the same name.
        /// </summary>
        public void Register(GlobalFlag flag)
        {
            if (this._allFlags.ContainsKey(flag.Name))
            {
                throw new Exception("Flag has already been registered: " + flag.Name);
            }

            // Enum.IsDefined with a string matches value names exactly, including case, so "debug"
            // is accepted as a custom name while "DEBUG" is refused.
            if (Enum.IsDefined(typeof(CoreFlags), flag.Name))
            {
                throw new Exception("Cannot create flag; flag is a core flag: " + flag.Name);
            }
            this._allFlags.Add(flag.Name, flag);
        }

        public void RegisterCoreFlag(GlobalFlag flag)
        {
            if (this._allFlags.ContainsKey(flag.Name))
            {
                throw new Exception("Flag has already been registered: " + flag.Name);
            }

            if (!Enum.IsDefined(typeof(CoreFlags), flag.Name))
            {
                throw new Exception("Cannot create core flag; flag is not a core flag: " + flag.Name);
            }
            this._allFlags.Add(flag.Name, flag);
        }

        public GlobalFlag GetFlag(CoreFlags name)
        {
            // For example, CoreFlags.MOB_TARGET is looked up under the key "MOB_TARGET".
            return GetFlag(name.ToString());
        }

        public GlobalFlag GetFlag(string name)
        {
            GlobalFlag flagRef;
            // A missing name throws rather than returning null; callers that expect absence use
            // FlagExists first.
            if (!this._allFlags.TryGetValue(name, out flagRef))
            {
                throw new Exception("Flag not registered: " + name);
            }
            return this._allFlags[name];
        }

        public GlobalFlag<T> GetFlag<T>(CoreFlags name) where T : WorldData
        {
            return GetFlag<T>(name.ToString());
        }

        public GlobalFlag<T> GetFlag<T>(string name) where T : WorldData
        {
            // The as cast yields null when a flag exists under this name but is not a
            // GlobalFlag<T> for this T, while a missing name still throws.
            return GetFlag(name) as GlobalFlag<T>;
        }

        public GlobalFlag<T1, T2> GetFlag<T1, T2>(CoreFlags name)
            where T1 : WorldData
            where T2 : WorldData
        {
            return GetFlag<T1, T2>(name.ToString());
        }

        public GlobalFlag<T1, T2> GetFlag<T1, T2>(string name)
            where T1 : WorldData
            where T2 : WorldData
        {
            // Yields null, as above, when the stored flag is not a GlobalFlag<T1, T2> with these
            // two type arguments.
            return GetFlag(name) as GlobalFlag<T1, T2>;
        }

        public bool FlagExists(string name)
        {
            return this._allFlags.ContainsKey(name);
        }

        public bool FlagExists(CoreFlags flag)
        {
            return this._allFlags.ContainsKey(flag.ToString());
        }

        public List<GlobalFlag> GetAllFlags()
        {
            // Returns a new list, so callers can register or delete flags while iterating the
            // result.
            return this._allFlags.Values.ToList();
        }

        public void DeleteFlag(GlobalFlag flag)
        {
            // Removes by name, so whatever flag is stored under that name goes, even a different
            // instance; an absent name is ignored.
            this._allFlags.Remove(flag.Name);
        }
    }
}
