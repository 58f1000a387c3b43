/*
 * Holds the player's side of a sector: up to five registered survivors, the data objects built
 * around them (each given this controller), and hidden survivors waiting in buildings.
 * Construction subscribes UpdateSurvivors to the phase manager's INJURY_UPDATE phase, so survivor
 * injuries, turning and needs advance there rather than through direct calls. Hidden survivors
 * take two steps: RegisterHiddenSurvivor reserves a building, and CreateHiddenSurvivor consumes
 * that reservation and builds the agent, drawing first from a custom pool filtered by names
 * recorded in a domain-wide flag. RegisterSurvivor and DeregisterSurvivor move agents between
 * controllers and clear their orders and missions on the way out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.Extensions;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player.BalanceOptions;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Player.Diary;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.Commands;
using Assets.Scripts.WorldData.Player.Shelf;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Dalrolin.Collections.Generic;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player
{
    public class PlayerController : IWorldListener
    {
        public SocialData Social;
        public DiaryData Diary;
        public CommandData Commands;
        public ShelfData Shelf;
        public PlayerModifierData Modifiers;
        private readonly Sector _sector;

        /// <summary>
        /// Backing set for Survivors, UsedFirstNames and UsedSecondNames; changed only by
        /// RegisterSurvivor and DeregisterSurvivor.
        /// </summary>
        private readonly HashSet<AgentWorldData> _survivors = new HashSet<AgentWorldData>();
        /// <summary>
        /// Buildings holding hidden survivors, with how many wait in each; CreateHiddenSurvivor
        /// decrements the count and drops the entry at zero, and a building can be reserved only
        /// while it has no entry.
        /// </summary>
        public Dictionary<Location, int> HiddenSurvivors = new Dictionary<Location, int>();
        public DiffController Difficulty;
        public DynamicOptionController DynamicOptions;
        public BalanceOptionController Balance;
        /// <summary>
        /// While false, UpdateSurvivors returns at once, so no injuries, turning or needs advance.
        /// </summary>
        public bool SurvivorsInTown = true;

        public Sector CurrentSector
        {
            get { return _sector; }
        }

        public StartProfile StartProfile
        {
            get { return CurrentSector.Scenario.GetTemplate<Templates.Scenarios.ScenarioTemplate>().Startup; }
        }

        public ReadOnlyHashSet<AgentWorldData> Survivors
        {
            // The wrapper is built on first read, and the same instance is returned afterwards.
            get { return _readOnlySurvivors ?? (_readOnlySurvivors = new ReadOnlyHashSet<AgentWorldData>(_survivors)); }
        }

        /// <summary>
        /// Rebuilt from the survivors on every read; passed to name assignment in
        /// CreateHiddenSurvivor.
        /// </summary>
        public HashSet<string> UsedFirstNames { get { return _survivors.Select(s => s.Identity.FirstName).ToHashSet(); } }
        public HashSet<string> UsedSecondNames { get { return _survivors.Select(s => s.Identity.SecondName).ToHashSet(); } }

        public PlayerController(Sector sector, DifficultySettings difficultySettings)
        {
            Social = new SocialData(this);
            Diary = new DiaryData(this);
            Commands = new CommandData(this);
            Modifiers = new PlayerModifierData(this);
            Shelf = new ShelfData(this);
            Difficulty = new DiffController(this, difficultySettings);
            DynamicOptions = new DynamicOptionController(this);
            Balance = new BalanceOptionController(this);
            _sector = sector;
            // Only phases flagged INJURY_UPDATE reach UpdateSurvivors.
            Singleton<DataManager>.Instance.PhaseManager.Listeners.Subscribe(this, UpdateSurvivors, x => x.Flag == Phase.Phases.INJURY_UPDATE);
        }

        /// <summary>
        /// Each injury update while the survivors are in town: their injuries run an hour of their
        /// course (the changes at one location make one diary entry), the infected whose infection
        /// has run out turn, their needs run an hour of theirs at the status impact (who ate, who
        /// washed and who took painkillers at one location make an entry each), and the
        /// redemptions that are over end.
        /// </summary>
        private void UpdateSurvivors(Phase phase)
        {
            if (!SurvivorsInTown)
                return;

            // Grouping by current location gives one injury entry per location; only survivors
            // whose update reports a change are listed in it.
            foreach (var here in _survivors.GroupBy(s => s.Place.CurrentLocation).ToList())
            {
                var updates = here.ToList().Select(s => s.Status.UpdateInjuries()).Where(u => u.HasChanged).ToList();
                if (updates.Any())
                {
                    Diary.RegisterEntry(new InjuryUpdateEntry(updates, here.Key, string.Concat(updates.Select(u => u.ToString())), null,
                        updates.Select(u => u.Agent).ToHashSet()));
                }
            }

            // Loops over a copy, so a change to the set during the loop does not break the
            // enumeration; survivors whose TryTurn fails are skipped and get no entry.
            foreach (var survivor in _survivors.ToList())
            {
                var location = survivor.Place.CurrentLocation;
                if (!survivor.Status.TryTurn())
                    continue;
                var entry = new ZombieTurnEntry(survivor, location, survivor.Identity.FirstName + "'s infection had run its course. " + survivor.HeSheIt(true) + " turned into a zombie. ",
                    null, new HashSet<AgentWorldData> { survivor });
                entry.AttachCinematicData(new CinematicData { CustomEffects = { CinematicData.CustomEffectTypes.ZOMBIE_TURN_SURPRISE }, Deaths = { survivor.Status.Obituary } });
                Diary.RegisterEntry(entry);
            }

            // Impact and rates are read once and then used for every survivor in this pass.
            var impact = GetDifficulty(DiffOption.DiffFlags.SURVIVOR_STATUS_IMPACT);
            var rates = Balance.GetOption<SurvivorStatusRates>();
            foreach (var here in _survivors.GroupBy(s => s.Place.CurrentLocation).ToList())
            {
                var needs = here.ToList().Select(s => s.Status.UpdateNeeds(impact, rates)).ToList();
                var eaters = needs.Where(n => n.Ate != null).ToList();
                if (eaters.Any())
                    Diary.RegisterEntry(new EatEntry(here.Key, string.Concat(eaters.Select(n => n.Agent.Identity.FirstName + " ate the " + n.Ate.Template.Name.ToLower() + ". ")),
                        null, eaters.Select(n => n.Agent).ToHashSet()));
                var washers = needs.Where(n => n.Washed).Select(n => n.Agent).ToList();
                if (washers.Any())
                    Diary.RegisterEntry(new ShowerEntry(here.Key, washers.FirstNames(true) + " washed in the bathroom. ", null, washers.ToHashSet()));
                // Unlike eating and washing, each painkiller taker gets an entry of their own.
                foreach (var taker in needs.Where(n => n.Painkillers != null))
                    Diary.RegisterEntry(new PainkillerEntry(here.Key, taker.Agent.Identity.FirstName + " took painkillers. " + taker.Painkillers, null,
                        new HashSet<AgentWorldData> { taker.Agent }));
            }

            // Runs last, after injuries, turning and needs have been applied for this phase.
            Social.EndMetRedemptions();
        }

        /// <summary>
        /// Combines the player's chosen setting for the flag with the scenario's own difficulty
        /// value for the same flag through GetModifier.
        /// </summary>
        public float GetDifficulty(DiffOption.DiffFlags flag)
        {
            return Difficulty.Settings[flag]
                .GetModifier(_sector.Scenario.GetTemplate().ScenDifficulties[flag]);
        }

        private ReadOnlyHashSet<AgentWorldData> _readOnlySurvivors;

        /// <summary>
        /// Each call passes null, so each hidden survivor takes a building of its own, and the loop
        /// throws once none is left.
        /// </summary>
        public void RegisterHiddenSurvivors(int count)
        {
            Debugging.Log("Registering " + count + " hidden survivors");
            for (var r = 0; r < count; r++)
            {
                RegisterHiddenSurvivor(null);
            }
        }

        public void RegisterHiddenSurvivor(Location startingLoc)
        {
            if (startingLoc == null)
            {
                // Skips reserved buildings; OrderBy puts false before true, so buildings with no
                // living agents come first, and ties keep the town map's order.
                startingLoc =
                    CurrentSector.TownMap.Buildings.Where(loc => !HiddenSurvivors.ContainsKey(loc))
                        .OrderBy(loc => loc.Agents.AgentsHere.Living().Any())
                        .FirstOrDefault();
                // Null here means every building already holds a reservation.
                if (startingLoc == null)
                {
                    throw new Exception("Couldn't find starting location for hidden survivor");
                }
            }
            // This check also guards a caller-supplied location, so a building never gets a second
            // reservation.
            if(HiddenSurvivors.ContainsKey(startingLoc))
                throw new Exception("Can't register hidden survivor - hiding location is already used");
            HiddenSurvivors.Add(startingLoc, 1);
        }

        public AgentWorldData CreateHiddenSurvivor(Location startingLoc = null)
        {
            // With no location, the reservation counts are left alone and an agent is still
            // created.
            if (startingLoc != null)
            {
                if (!HiddenSurvivors.ContainsKey(startingLoc))
                    throw new Exception("Can't create hidden survivor in " + startingLoc.NameAndCoord +
                                        " - none registered here");
                HiddenSurvivors[startingLoc] -= 1;
                if (HiddenSurvivors[startingLoc] <= 0)
                    HiddenSurvivors.Remove(startingLoc);
            }

            // The sector's parent must be a Domain; otherwise the cast gives null and reading
            // GlobalFlags throws.
            var domain = CurrentSector.Hierarchy.Parent as Domain;
            var globalFlags = domain.GlobalFlags;
            GlobalFlag flag;
            // A new flag starts at 0 and is incremented below, so the first hidden survivor
            // created leaves it at 1.
            if (!globalFlags.FlagExists(GlobalData.CoreFlags.HIDDEN_SURVIVORS_PLACED))
            {
                flag = new GlobalFlag(GlobalData.CoreFlags.HIDDEN_SURVIVORS_PLACED);
                globalFlags.RegisterCoreFlag(flag);
                flag.Count = 0;
            }
            else
            {
                flag = globalFlags.GetFlag(GlobalData.CoreFlags.HIDDEN_SURVIVORS_PLACED);
            }
            flag.Count++;
            AgentWorldData agent;
            // A custom survivor is returned straight away, skipping generated gender, name,
            // occupation and prejudice; its full name is logged so it is not drawn again.
            var survivor = TryGetCustomSurvivor();
            if (survivor != null)
            {
                agent = survivor.CloneAgent();
                LogBlockedName(agent.Identity.FullName);
                return agent;
            }
            agent = new AgentWorldData(_sector.Scenario.Data.AgentTemplateManager);
            AgentGroupBuilder.AssignGender(agent);

            agent.Template.AssignName(agent, UsedFirstNames, UsedSecondNames);
            // Throws when every core occupation is already held by a survivor; the actual choice
            // is left to AssignOccupation.
            if(!_sector.Scenario.Data.AgentTemplateManager.GetCoreOccupations(true).Where(occ => !Survivors.Any(s => s.Personal.Occupation == occ)).ToList().Any())
                throw new Exception("Couldn't find an available occupation for hidden survivor");
            AgentGroupBuilder.AssignOccupation(this, agent);

            AgentGroupBuilder.AssignMiscDemographics(agent);
            // Prejudice is assigned against a copy of the current survivors.
            var hashSet = Survivors.ToHashSet();

            AgentGroupBuilder.AssignPrejudice(this, agent, hashSet);
            return agent;
        }

        /// <summary>
        /// Gets or creates the domain flag whose Text stores blocked names; unlike the placement
        /// counter, its Count is not touched.
        /// </summary>
        private GlobalFlag GetBlockedNameFlag()
        {
            var globalFlags = (CurrentSector.Hierarchy.Parent as Domain).GlobalFlags;
            GlobalFlag flag;
            if (!globalFlags.FlagExists(GlobalData.CoreFlags.BLOCKED_NAMES_FROM_POOL))
            {
                flag = new GlobalFlag(GlobalData.CoreFlags.BLOCKED_NAMES_FROM_POOL);
                globalFlags.RegisterCoreFlag(flag);
            }
            else
            {
                flag = globalFlags.GetFlag(GlobalData.CoreFlags.BLOCKED_NAMES_FROM_POOL);
            }
            return flag;
        }

        /// <summary>
        /// Blocks the full name of every living or dead agent in the sector, plus each name
        /// recorded in the flag, then picks at random among the custom agents whose names are not
        /// blocked.
        /// </summary>
        private AgentWorldData TryGetCustomSurvivor()
        {
            var blocked = new List<string>();
            blocked.AddRange(_sector.Agents.LivingAndDead.Select(x => x.Identity.FullName).ToList());
            var blockedNameFlag = GetBlockedNameFlag();
            // look for blocked by flag
            if (!string.IsNullOrEmpty(blockedNameFlag.Text))
            {
                // The lazy pattern takes each percent-sign pair in turn, so "%Ann Lee%%Bo Ray%"
                // yields "Ann Lee" and "Bo Ray" once the percent signs are removed.
                var matches = VariablePattern.Matches(blockedNameFlag.Text);
                blocked.AddRange(matches.Cast<object>().Select(r => r.ToString().Replace("%", "")));
            }
            var survivor = CurrentSector.Scenario.Data.AgentTemplateManager.GetCustomAgentsInPool(blocked.ToHashSet()).Random();
            return survivor;
        }

        /// <summary>
        /// Matches the shortest run between two percent signs, the form LogBlockedName writes.
        /// </summary>
        private static readonly Regex VariablePattern = new Regex(@"\%(.*?)\%");

        /// <summary>
        /// Appends the name wrapped in percent signs, starting the text fresh when it is null or
        /// empty, so TryGetCustomSurvivor can read it back.
        /// </summary>
        private void LogBlockedName(string fullName)
        {
            string pattern = "%" + fullName + "%";
            var flag = GetBlockedNameFlag();
            if (string.IsNullOrEmpty(flag.Text))
                flag.Text = pattern;
            else
                flag.Text += pattern;
        }

        public void RegisterSurvivor(AgentWorldData survivor)
        {
            // Registering a survivor with the controller it already has does nothing.
            if (survivor.Controller == this)
                return; // if survivor already has this controller, just exit
            // Another controller releases the survivor first, clearing its orders and missions
            // there.
            if (survivor.Controller != null)
                survivor.Controller.DeregisterSurvivor(survivor);
            // Five is the cap: with five already registered, any new one throws.
            if (_survivors.Count >= 5)
            {
                throw new Exception("Can't register more than 5 survivors. Currently registered: " +
                                    _survivors.FullNames(true));
            }
            survivor.SetController(this);
            _survivors.Add(survivor);
            // Relationships are rebuilt after every addition.
            Social.CreateRelationships();
        }

        /// <summary>
        /// Scans every location's missions for ones that list the agent as assigned.
        /// </summary>
        private List<Mission> GetMissionsWithSurvivor(AgentWorldData agent)
        {
            return CurrentSector.TownMap.AllLocations.SelectMany(loc => loc.MissionController.MissionsHere,
                (loc, m) => new {loc, m}).Where(a => a.m.Assigned.Contains(agent)).Select(a => a.m).ToList();
        }

        public void DeregisterSurvivor(AgentWorldData survivor)
        {
            // Only orders at the survivor's current location are searched.
            var orders =
                    survivor.Place.CurrentLocation.Orders.AllOrders.ToList()
                        .Where(o => o.Assigned.Contains(survivor))
                        .ToList();
            foreach (var order in orders)
            {
                order.RemoveAgent(survivor);
            }
            var missions = GetMissionsWithSurvivor(survivor);
            // if this is the last survivor assigned to a mission, cancel the mission
            foreach (var mission in missions)
            {
                // if one assigned and they are it
                if (mission.Assigned.Count == 1 && mission.Assigned.First() == survivor)
                {
                    // For a sole assignee, a mission outside a building has its cargo cleared and
                    // is cancelled, while a mission in a building is kept with nobody assigned.
                    Debugging.Log("Removing dead sole survivor from mission");
                    // if this is a wasteland mission
                    if (mission.Location.Category != Location.Categories.BUILDING)
                    {
                        mission.ClearCargo(true);
                        mission.RemoveAgent(survivor);
                        // cancel mission
                        mission.Cancel();
                    }
                    else
                    {
                        // just remove the dead survivor from the mission
                        mission.RemoveAgent(survivor);
                    }
                }
                else
                {
                    mission.RemoveAgent(survivor);
                }
            }
            // The set is updated before the agent drops its controller, and relationships are
            // cleaned last.
            _survivors.Remove(survivor);
            survivor.RemoveFromController();
            Social.CleanRelationships();
        }
    }
}
