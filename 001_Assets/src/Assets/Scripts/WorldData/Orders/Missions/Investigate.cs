/*
 * Runs an investigation mission against one building and writes the diary report for it. Execute
 * moves the party a few steps per call and, once it has arrived, runs DoInvestigation, Report,
 * ReturnToOrigin and Cancel in that order. DoInvestigation marks the chosen border locations as
 * fully known, may injure the party, and stores room knowledge gains in CachedKnowledgeUpdate
 * before applying them. It then optionally runs a sniping assault that fills WeaponUses and the
 * kill tallies. GetText reads those same fields, so the report is only valid after the
 * investigation has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.BalanceOptions;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Core;
using static Dalrolin.Data.BoxSpatial;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Orders.Missions
{
    public class Investigate : Mission
    {
        /// <summary>
        /// When set, DoInvestigation runs DoAssault after the room knowledge has been applied, and
        /// the risk and report texts gain assault sentences.
        /// </summary>
        public bool IsAssault { get; set; }
        /// <summary>
        /// Lets DoSnipeInRoom skip the d6 roll that can call off shooting into rooms holding four
        /// or fewer sleepers.
        /// </summary>
        public bool SkipAssaultRolls;
        /// <summary>
        /// Set by DoAssault when no assigned agent has a sniping primary weapon with ammo in Cargo.
        /// GetText reads it to explain why nobody fired.
        /// </summary>
        private bool _noAssaultingSurvivors { get; set; }

        /// <summary>
        /// Set by TryInjureInvestigators when the party runs into trouble. It stops the room
        /// investigation, and GetText then ends with the encounter text.
        /// </summary>
        public bool EncounteredRisk = false;

        /// <summary>
        /// Assigned from Destination only when Execute finds the party has arrived, so it is null
        /// before that.
        /// </summary>
        public Location TargetBuilding { get; private set; }
        /// <summary>
        /// Knowledge gain per room, summed by InvestigateRooms and applied by
        /// UpdateKnowledgeOnTargetLocation. It stays null when the investigation stops on a risk
        /// encounter, and GetText checks it for null.
        /// </summary>
        public Dictionary<Partition, float> CachedKnowledgeUpdate { get; private set; }

        public List<Injury> Injuries = new List<Injury>();
        /// <summary>
        /// Shots or uses per weapon, counting hits, misses and defensive uses. Report turns it into
        /// cinematic sounds, and DoAssault turns it into noise.
        /// </summary>
        public Dictionary<ArtifactWorldData, int> WeaponUses = new Dictionary<ArtifactWorldData, int>();

        /// <summary>
        /// Kills per agent from sniping, used only to name the shooters and total the kills in
        /// GetText.
        /// </summary>
        private readonly Dictionary<AgentWorldData, int> _snipeAssaultKills = new Dictionary<AgentWorldData, int>();
        private readonly Dictionary<AgentWorldData, int> _lureAssaultKills = new Dictionary<AgentWorldData, int>();

        /// <summary>
        /// True when the target had no knowledge before this investigation. It is captured in
        /// Execute before DoInvestigation raises the knowledge.
        /// </summary>
        public bool FreshDiscovery { get; private set; } = false;

        /// <summary>
        /// Looks up the INVESTIGATE order template through the destination's parent. That parent
        /// must be a Sector, or the cast throws.
        /// </summary>
        public Investigate(MissionData controller, Location origin, Location destination)
            : base(((Sector)destination.Hierarchy.Parent).Scenario.Data.OrderTemplateManager.GetOrderTemplate(OrderTemplate.Flags.INVESTIGATE), controller, origin, destination)
        { }

        /// <summary>
        /// Chosen from RiskAversion and StartBorder, and computed again on every read.
        /// DoBorderInvestigation, GetBorderDescription and InvestigatedExteriorLocations all use
        /// it.
        /// </summary>
        public List<Directions> BordersToInvestigate
        {
            get { return GetBordersForRiskAndStartBorder(RiskAversion, StartBorder); }
        }

        public List<Location> InvestigatedExteriorLocations
        {
            get
            {
                // Maps each investigated direction to the location that borders TargetBuilding on
                // that side.
                return BordersToInvestigate.Select(b => new { b, field = TargetBuilding.Borders.BorderLocations[b] }).Select(a => a.field).ToList();
            }
        }

        public override void Execute()
        {
            // The base call updates Status. A status of None means there is nothing to run.
            base.Execute();
            if (Status == Statuses.None)
                return;


            // Caps the number of Transition calls per Execute at five, whatever MaxSpeedCounter
            // is.
            const int duplicateLoopCounter = 5;
            int counter = duplicateLoopCounter;
            // A freshly assigned mission makes one move. Once en route it moves up to
            // MaxSpeedCounter times. For example, with MaxSpeedCounter 3 and Status EN_ROUTE, the
            // party makes three moves unless it reaches the destination first.
            int maxMoves = Status == Statuses.ASSIGNED ? 1 : MaxSpeedCounter;
            while (counter > 0 && SpeedCounter < maxMoves && Status != Statuses.AT_DESTINATION)
            {
                counter--;
                SpeedCounter++;
                Transition(GetNextLocation());
            }
            // Reset so the next Execute starts counting moves from zero.
            SpeedCounter = 0;


            // Any status other than ASSIGNED or EN_ROUTE means the party has arrived, so the whole
            // investigation and return happen in this single call.
            if (Status != Statuses.ASSIGNED && Status != Statuses.EN_ROUTE)
            {
                Dalrolin.Unity.Debugging.Log("[INVESTIGATING!] " + Controller.Location.NameAndCoord + ": " + Assigned.FullNames(true), Debugging.MessageTypes.Default);

                TargetBuilding = Destination;

                //How much knowledge there was when it was first discovered
                //Used for the diary text
                FreshDiscovery = TargetBuilding.Knowledge.CalculateKnowledge() <= 0;

                // Must run before Report, because GetText needs CachedKnowledgeUpdate, the
                // injuries and the kills filled in here.
                DoInvestigation();
                Report();
                ReturnToOrigin();

                Cancel();
            }
        }

        internal override List<ArtifactWorldData> GetRecommendedCargoForMission()
        {
            //want all the stuff
            return GetAllItemsExceptCargoAndInventory()
                .Select(a => new {a, bonus = a.GetFinalBonus(ArtifactWorldData.FinalBonuses.INVESTIGATE)})
                .Where(a => a.bonus > 0)
                .OrderByDescending(a => a.bonus).Select(a => a.a)
                //max as many as you expect agents to actually use on the mission
                .Take(Assigned.Count)
                .ToList();
        }

        /// <summary>
        /// Describes how much each risk level investigates, adding the assault sentence when
        /// IsAssault is set. Any unlisted level throws.
        /// </summary>
        public override string GetRiskText()
        {
            string assaultString = "";
            if (IsAssault)
            {
                assaultString = "Survivors with ranged weapons and ammunition will attempt to shoot zombies inside. ";
            }

            switch (RiskAversion)
            {
                case RiskAversions.NONE:
                    return "Survivors will fully reveal the exterior of the location, and any rooms with external entrances. " +
                           assaultString;
                case RiskAversions.LOW:
                    return "Survivors will investigate the exterior and interior of the location at the first border. " + assaultString;
                case RiskAversions.MEDIUM:
                    return "Survivors will investigate the exterior and interior of the location around three borders. " + assaultString;
                case RiskAversions.HIGH:
                    return "Survivors will investigate the exterior and interior of the location from all sides. " + assaultString;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void Report()
        {
            // GetText also marks an unvisited building as INVESTIGATED when no risk was met, so
            // Report changes state as well as writing text.
            string reportText = GetText();

            var entry = new InvestigateEntry(FreshDiscovery, TargetBuilding, RiskAversion, reportText);

            // Puts the travel disruptor's text before the investigation text.
            entry.PrependText(Disruptor.Text);

            var cinData = new CinematicData
            {
                Injuries = Breach.GetInjuryCinematics(Injuries)
            };
            // Each weapon's use count from WeaponUses becomes sound in the cinematic.
            cinData.ParseWeaponItemUseToSounds(WeaponUses);

            entry.AttachCinematicData(cinData);
            SendEntryToDiary(entry);
        }

        private void DoAssault()
        {
            // Agents whose primary weapon can snipe and has at least one round available in Cargo.
            // The list only decides _noAssaultingSurvivors; the loop below checks each agent
            // again.
            List<AgentWorldData> rangedOptional =
                Assigned.Where((a => a.Inventory.Primary != null))
                    .Select(a => new {a, wep = a.Inventory.Primary})
                    .Where(a => a.wep.HasFinalBonus(ArtifactWorldData.FinalBonuses.SNIPING) && a.wep.ConsumablesAvailable(Cargo, 1).Any())
                    .Select(a => a.a).ToList();

            _noAssaultingSurvivors = !rangedOptional.Any();

            // The same room set the investigation used, taken from StartBorder and RiskAversion.
            List<Partition> rooms = Mission.GetAccessibleRooms(Destination, StartBorder, RiskAversion);

            foreach (Partition room in rooms)
            {
                // Each living agent with a primary weapon takes a turn in each room. Snipers
                // shoot; other weapons go to DoLureFromRoom.
                foreach (AgentWorldData a in Assigned.Living().ToList())
                {
                    if (a.Inventory.Primary is null)
                    {
                        continue;
                    }

                    // Once the destination has one sleeper or fewer left, this returns from
                    // DoAssault as a whole, so the noise step below is skipped too.
                    if (Destination.Town.Zombies.GetSleepers(Destination, false) <= 1)
                    {
                        return;
                    }

                    if (a.Inventory.Primary.HasFinalBonus(ArtifactWorldData.FinalBonuses.SNIPING))
                    {
                        DoSnipeInRoom(a, room);
                    }
                    else
                    {
                        DoLureFromRoom(a, room);
                    }
                }
            }

            // Only weapons with a QUIETNESS bonus add noise here. Each recorded use adds 0.1 with
            // a chance of one minus the bonus. For example, quietness 0.4 over 5 uses gives about
            // 3 noisy shots, or 0.3 noise.
            float totalNewNoise = 0f;
            foreach (KeyValuePair<ArtifactWorldData, int> weaponUse in WeaponUses)
            {
                if (weaponUse.Key.HasFinalBonus(ArtifactWorldData.FinalBonuses.QUIETNESS))
                {
                    float chance = weaponUse.Key.GetFinalBonus(ArtifactWorldData.FinalBonuses.QUIETNESS);

                    // A quietness of 1 or more means the weapon's uses add no noise at all.
                    if (chance >= 1f)
                    {
                        // Silencer blocks all sound
                        continue;
                    }
                    else
                    {
                        for (int i = 0; i < weaponUse.Value; i++)
                        {
                            if (Rng.Value > chance)
                            {
                                totalNewNoise += .1f;
                            }
                        }
                    }
                }
            }

            // The added noise is capped at 0.75, so eight or more noisy shots all count as 0.75.
            totalNewNoise = System.Math.Min(totalNewNoise, .75f);

            Destination.Noise.Adjust(totalNewNoise, true);
        }

        private int DoSnipeInRoom(AgentWorldData agent, Partition room)
        {
            ArtifactWorldData weapon = agent.Inventory.Primary;
            // At least one round must be available in Cargo for the weapon, or no shot is taken.
            List<ArtifactWorldData> ammo = weapon.ConsumablesAvailable(Cargo, 1);

            if (!ammo.Any() || ammo.Count(true) <= 0)
            {
                return 0;
            }

            int sleepers = Destination.Town.Zombies.GetSleepers(room, true);

            if (sleepers <= 0)
            {
                return 0;
            }

            // With four or fewer sleepers in the room, a d6 roll above the sleeper count calls off
            // the shot. For example, two sleepers abort on a roll of 3 to 6, four times in six.
            // Five or more sleepers always go ahead.
            if (!SkipAssaultRolls && sleepers <= 4 && Dice.RollD6() > sleepers)
            {
                // Decided against shooting the zombies at all!
                return 0;
            }


            float skill = weapon.GetFinalBonus(ArtifactWorldData.FinalBonuses.SNIPING);

            if (skill <= 0f)
            {
                return 0;
            }

            float score = agent.Personal.GetActualSkillScore(OrderTemplate.Flags.SNIPE);
            // The average of the weapon's sniping bonus and the agent's SNIPE skill. Because the
            // miss roll below is at most 0.5, a chance to hit of 0.5 or more never misses.
            float chanceToHit = skill * .5f + score * .5f;
            // A miss costs exactly one round and is counted in WeaponUses, but kills nothing.
            if ((Rng.Range(0f, .5f)) > chanceToHit)
            {
                // Used up one shot missing, no dead zeds here
                weapon.Consume(ammo, 1);
                this.LogAssaultMiss(agent, weapon, 1);
                return 0;
            }

            // Expected kills = 50% of rolls (this according to complicated tests, don't breath on it)
            int rolls = (int)System.Math.Floor((double)(sleepers / 2f));
            if (rolls <= 0)
            {
                return 0;
            }
            rolls = System.Math.Min(rolls, ammo.Count(true));

            int kills = (int)System.Math.Floor(rolls / 2f);
            if (kills <= 0)
            {
                return 0;
            }

            // Only the killing shots use up ammo. Each kill costs one round.
            weapon.Consume(ammo, kills);
            if (!WeaponUses.ContainsKey(weapon))
            {
                WeaponUses.Add(weapon, 0);
            }
            WeaponUses[weapon] += kills;

            // Kills leave the room's sleeper count and become corpses in the room's parent
            // Location, so later sleeper counts in GetText already leave them out.
            Destination.Town.Zombies.AddSleepersToRoom(room, -kills);
            ((Location) room.Hierarchy.Parent).Waste.AddCorpses(kills, room);

            if (!_snipeAssaultKills.ContainsKey(agent))
            {
                _snipeAssaultKills.Add(agent, 0);
            }

            // Adds to this agent's total across rooms, and GetText sums these totals. DoAssault
            // does not use the value returned below.
            _snipeAssaultKills[agent] += kills;

            return kills;
        }


        private void LogAssaultMiss(AgentWorldData agent, ArtifactWorldData weapon, int shots)
        {
            // Missed shots go into the same per-weapon tally as kills, so they also make cinematic
            // sound and assault noise.
            if (!WeaponUses.ContainsKey(weapon))
            {
                WeaponUses.Add(weapon, 0);
            }
            WeaponUses[weapon] += shots;
        }

        private int DoLureFromRoom(AgentWorldData agent, Partition room)
        {
            return 0;
        }

        private void DoInvestigation()
        {
            // Border knowledge is granted before the injury check, so the outside is revealed even
            // when a risk encounter cuts the investigation short.
            DoBorderInvestigation();
            TryInjureInvestigators();

            // After an encounter, CachedKnowledgeUpdate is not created here and no room knowledge
            // or assault follows.
            if (EncounteredRisk)
            {
                return;
            }

            CachedKnowledgeUpdate = new Dictionary<Partition, float>();

            float modifier = 1f * Location.Town.Players.ActivePlayer.GetDifficulty(DiffOption.DiffFlags.INVESTIGATION_CHALLENGE);
            // A negative difficulty value is treated as zero before it is passed to each challenge
            // roll.
            if (modifier < 0f) modifier = 0f;

            foreach (AgentWorldData a in Assigned.Living().ToList())
            {
                RollChallenge(a, CargoPlusInventory, modifier, true);
            }


            // The mean of every entry in Scores, each taken as its integer Results value.
            double avg = Scores.SelectMany(s => s.Value).Average(a => (int)a);

            Order.Results expectedMinimum = Dalrolin.Unity.Entities.DomainGameEntity.CurrentModel.Player.Balance.GetOption<InvestigationBaselines>().GetMinimumResultsPerGroupSize(Assigned.Count);

            //Average results level
            Order.Results results = (Order.Results)(int)avg;

            //Minimum character score for the party
            if (results < expectedMinimum)
                results = expectedMinimum;

            //Always excellent in the tutorial.
            if (Location.Town.Scenario.GetTemplate().Label == Templates.Scenarios.ScenarioTemplate.Labels.TUTORIAL)
                results = Order.Results.EXCELLENT;


            Dalrolin.Unity.Debugging.Log("Average investi score: " + avg + " | " + results.ToString() + " (min score: " + expectedMinimum + ")", Debugging.MessageTypes.Default);

            List<Partition> rooms = Mission.GetAccessibleRooms(Destination, StartBorder, RiskAversion);


            foreach (Partition room in rooms)
            {
                // Every accessible room gets the same knowledge amount for the party's result
                // level.
                InvestigateRooms(results, room);
            }
            UpdateKnowledgeOnTargetLocation();

            // The assault comes after the knowledge update, so the kills change what GetText
            // reports as seen, not what was learned.
            if (IsAssault)
            {
                DoAssault();
            }
        }


        private void TryInjureInvestigators()
        {
            // NONE and LOW never risk injury. MEDIUM goes on only on a d6 roll of 1, and the coin
            // toss then halves both levels. That leaves 1 in 12 for MEDIUM and 1 in 2 for HIGH
            // before the difficulty and trouble rolls.
            if (RiskAversion <= RiskAversions.LOW) return;

            if (RiskAversion == RiskAversions.MEDIUM && Dice.RollD6() >= 2) return;

            if (Coin.Toss()) return;

            float diffMod = Location.Town.Players.ActivePlayer.Difficulty.GetModifier(DiffOption.DiffFlags.INVESTIGATION_CHALLENGE);

            // Zero or negative difficulty, or the tutorial, rules out an encounter.
            if (diffMod <= 0 || Location.Town.Scenario.GetTemplate().Label == Templates.Scenarios.ScenarioTemplate.Labels.TUTORIAL)
            {
                return;
            }

            // Goes on only when a draw between zero and the difficulty modifier is at least a
            // uniform draw. A larger modifier makes that more likely.
            if (Rng.Range(0f, diffMod) < Rng.Value)
            {
                return;
            }

            float f = TravelDisruptor.GetTroubleRatioInBorders(TargetBuilding, Assigned.Count);

            Dalrolin.Unity.Debugging.Log($"Trying to injure investigators; trouble factor: {f:P1}", Debugging.MessageTypes.Default);

            // The trouble ratio around the building acts as the final chance. For example, f = 0.3
            // goes on when the draw is 0.3 or less.
            if (f < Rng.Value)
                return;

            EncounteredRisk = true;

            // Every assigned agent is checked here, living or not. One who defends with a weapon
            // spends a round if the weapon needs one and is not injured.
            foreach (AgentWorldData a in Assigned.ToList())
            {
                ArtifactWorldData wep = a.Inventory.Primary;
                if (wep != null && wep.GetFinalBonus(ArtifactWorldData.FinalBonuses.COMBAT) > Rng.Value
                    && (!wep.RequiresConsumable() || wep.ConsumablesAvailable(this.Cargo, 1).Any()))
                {
                    if (wep.RequiresConsumable())
                    {
                        wep.Consume(wep.ConsumablesAvailable(this.Cargo, 1), 1);
                    }
                    WeaponUses.Add(wep, 1);
                }
                else
                {
                    // Without a usable weapon, passing either a DEFEND skill roll or a grit roll
                    // avoids harm. Failing both causes a minor gripping injury.
                    if (a.Personal.GetActualSkillScore(OrderTemplate.Flags.DEFEND) > Rng.Value
                        || a.Personal.FGrit > Rng.Value)
                        continue;


                    Injury inj = a.Status.CauseInjury(Severity.Flags.MINOR, ComponentTemplate.Flags.ZOMBIE_GRIPPING, false);

                    //only track the ones that were actually damaged
                    if (inj != null)
                        Injuries.Add(inj);
                }
            }

        }

        private void DoBorderInvestigation()
        {
            // Only a building has the border locations this relies on, so any other category
            // throws.
            if (TargetBuilding.Category != Location.Categories.BUILDING)
            {
                throw new Exception("Can only investigate around buildings");
            }

            Dictionary<Directions, Location> borders = TargetBuilding.Borders.BorderLocations;

            foreach (Directions b in BordersToInvestigate)
            {
                Dalrolin.Unity.Debugging.Log("Investigating border: " + b + " - " + borders[b].NameAndCoord, Debugging.MessageTypes.Default);

                //The borders of the target are immediately set to certain knowledge,
                //and said in the report.
                borders[b].Knowledge.SetKnowledge(1f, TimeManager.GameWorldTime, true, false);
            }
        }

        private void InvestigateRooms(Order.Results result, Partition room)
        {
            // A room met more than once adds up its knowledge gain rather than replacing it.
            if (!CachedKnowledgeUpdate.ContainsKey(room))
            {
                CachedKnowledgeUpdate.Add(room, 0f);
            }
            // The knowledge gain for a result level comes from the InvestigationBaselines balance
            // option.
            float kgFactor = Dalrolin.Unity.Entities.DomainGameEntity.CurrentModel.Player.Balance.GetOption<InvestigationBaselines>().GetKnowledgeGained(result);
            CachedKnowledgeUpdate[room] += kgFactor;
        }

        private void UpdateKnowledgeOnTargetLocation()
        {
            // Null means the investigation stopped on a risk encounter, so no knowledge is
            // applied.
            if (CachedKnowledgeUpdate == null)
            {
                return;
            }

            foreach (KeyValuePair<Partition, float> update in CachedKnowledgeUpdate)
            {
                // Adjusts, so the cached amount is added to the room's existing knowledge at the
                // current game time.
                update.Key.Knowledge.AdjustKnowledge(update.Value, TimeManager.GameWorldTime, true);
            }
        }


        private string GetEncounterText()
        {
            var sb = new StringBuilder();
            sb.AppendLine(Assigned.HeSheItThey(true) + " encountered too many zombies while trying to observe the interior. ");

            if (!Injuries.Any())
                sb.AppendLine("Despite taking a risk, " + Assigned.HeSheItThey(false) + " fled the location unharmed. ");
            else
            {
                // Names each injured agent once.
                List<AgentWorldData> agents = Injuries.Select((a => a.Agent)).Distinct().ToList();
                sb.AppendLine("The risk didn't pay off. " + agents.FirstNames(true) + " " + agents.WasWere(false) +
                              " injured while trying to flee. ");
            }

            return sb.ToString();
        }

        private string GetText()
        {
            var sb = new StringBuilder();


            // The living agent with the best INVESTIGATE skill speaks for the party. With no
            // living agent, the report cannot be written and this throws.
            AgentWorldData reporter = Assigned.Living().OrderByDescending(a => a.Personal.GetActualSkillScore(OrderTemplate.Flags.INVESTIGATE)).FirstOrDefault();
            if (reporter == null)
            {
                throw new Exception("Investigators returned, but couldn't find a reporter?");
            }


            sb.AppendLineFormat("{0} investigated the {1} at {2}. ", Assigned.FirstNames(true), TargetBuilding.Name.ToLower(), TargetBuilding.Address);
            var livingAgents = Assigned.Living().ToList();


            sb.AppendLine(GetBorderDescription(reporter));



            //Encounter text
            if (EncounteredRisk)
            {
                // The encounter report ends here, and the building's visit state is left as it
                // was.
                sb.AppendLine(this.GetEncounterText());
                return sb.ToString();
            }
            else
            {
                if (TargetBuilding.VisitState == Location.VisitStates.UNVISITED)
                {
                    TargetBuilding.VisitState = Location.VisitStates.INVESTIGATED;
                }
            }


            if (CachedKnowledgeUpdate == null)
            {
                throw new Exception("Can't get text, investigation hasn't happened yet?");
            }

            // Only rooms that still hold sleepers after the assault count as seen. Their cached
            // knowledge feeds the confidence below.
            Dictionary<Partition, float> rooms = CachedKnowledgeUpdate
                .Where(room => Location.Town.Zombies.GetSleepers(room.Key, true) > 0)
                .ToDictionary<Partition, float>();


            if (!rooms.Any())
            {
                sb.AppendLine(livingAgents.HeSheItThey(true) + " didn't get a good look inside the building. ");
                sb.AppendLine(GetSpecialComment(reporter, -1));
                return sb.ToString();
            }

            float avg = 0;
            // The average knowledge over the seen rooms becomes the reporter's confidence and the
            // chance of a special comment.
            if (rooms.Values.Sum() >= 0)
            {
                avg = rooms.Values.Average((x => x));
            }

            int totalZombiesSeen = rooms.Keys.Select((r => new { r, sleepers = Location.Town.Zombies.GetSleepers(r, true) })).Sum((a => a.sleepers));
            if (totalZombiesSeen <= 0)
            {
                sb.AppendLine(livingAgents.HeSheItThey(true) + " looked through the windows, but didn't see any zombies inside. ");
            }
            else if (rooms.Count <= 3)
            {
                if (totalZombiesSeen == 1)
                {
                    sb.AppendLine(livingAgents.HeSheItThey(true) + " looked through the windows and saw a zombie inside. ");
                }
                else
                {
                    sb.AppendLine(livingAgents.HeSheItThey(true) + " looked through the windows and saw " + totalZombiesSeen.DigitToWordApproximate(false) + " zombies inside. ");
                }
            }
            else
            {
                sb.AppendLineFormat(totalZombiesSeen > 1 ? "{0} looked through the windows and saw {1} zombies inside several rooms." : "{0} looked through the windows and saw a zombie inside.", livingAgents.HeSheItThey(true), totalZombiesSeen.DigitToWordApproximate(false));
            }

            sb.AppendLine(reporter.Identity.FirstName + " " + GetConfidence(avg) + " with the result. ");

            var specialComment = GetSpecialComment(reporter, avg);
            if (!string.IsNullOrEmpty(specialComment))
            {
                sb.AppendLine(specialComment);
            }

            // With IsAssault set and no sniper holding ammo, only the reason nobody fired is
            // given, and the kill text is skipped.
            if (IsAssault && _noAssaultingSurvivors)
            {
                if (Assigned.Count == 1)
                {
                    sb.AppendLine(Assigned.FirstNames(true) + " didn't have a ranged weapon with ammo, so " + Assigned.First().HeSheIt(false) + " returned without firing into the building. ");
                }
                else
                {
                    sb.AppendLine(Assigned.HeSheItThey(true) + " didn't have any ranged weapons with ammo, so " + Assigned.HeSheItThey(false) + " returned without firing into the building. ");
                }
            }
            else if (IsAssault && totalZombiesSeen > 0)
            {
                sb.Append("After the investigation, " + livingAgents.HeSheItThey(false) + " attempted to shoot the zombies inside. ");



                // Both shots and misses are counted in WeaponUses, but only kills count here. With
                // no kills the text says nothing was hit.
                if (_snipeAssaultKills.Any() && _snipeAssaultKills.Sum((a => a.Value)) > 0)
                {
                    if (_snipeAssaultKills.Sum((a => a.Value)) > 1)
                    {
                        sb.Append(_snipeAssaultKills.Keys.FirstNames(true) + " shot " + _snipeAssaultKills.Sum((a => a.Value)).DigitToWordApproximate(false) + " of them before returning. ");
                    }
                    else
                    {
                        sb.Append(_snipeAssaultKills.Keys.FirstNames(true) + " shot one of them before returning. ");
                    }
                }
                else
                {
                    sb.Append("But " + livingAgents.HeSheItThey(false) + " didn't hit anything. ");
                }
            }




            return sb.ToString();
        }

        private string GetSpecialComment(AgentWorldData reporter, float confidence)
        {
            // Confidence of 0.1 or less gives no comment. Above that, the confidence is also the
            // chance of a comment. For example, 0.6 comments about six times in ten.
            if (confidence <= .1f)
                return string.Empty;

            if (confidence < Rng.Value)
                return string.Empty;

            ArtifactWorldData specialStructure = TargetBuilding.Summary.SpecialStructure;
            // A special structure takes priority over the loot hints.
            if (specialStructure != null)
            {
                return reporter.HeSheIt(true) + " thinks there might be " + specialStructure.Name.ToLower().AorAn(true) +
                       " inside. ";
            }

            // A category counts only above its threshold: more than 2 weapons, medical items or
            // tools, or more than 3 food items.
            List<List<ArtifactWorldData>> options = new List<List<ArtifactWorldData>>();

            List<ArtifactWorldData> weapons = TargetBuilding.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.WEAPON);
            if (weapons.Count > 2)
                options.Add(weapons);

            List<ArtifactWorldData> foods = TargetBuilding.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.FOOD);
            if (foods.Count > 3)
                options.Add(foods);

            List<ArtifactWorldData> medkits = TargetBuilding.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.MEDICAL);
            if (medkits.Count > 2)
                options.Add(medkits);

            List<ArtifactWorldData> tools = TargetBuilding.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.TOOL);
            if (tools.Count > 2)
                options.Add(tools);


            if (!options.Any())
                return string.Empty;


            // One qualifying list is picked with its item count as the weight, and its first
            // item's primary category chooses the wording. For example, 3 weapons against 6 food
            // favours food.
            ArtifactCategory.Flags artType = options.RandomElementByWeight(x => x.Count).First().Template.PrimaryCategory;

            var sb = new StringBuilder();
            sb.Append(reporter.HeSheIt(true) + " says it was occupied recently. " + reporter.HeSheIt(true) + " thinks there might be some ");

            switch (artType)
            {
                case ArtifactCategory.Flags.FOOD:
                    sb.Append("food inside. ");
                    break;
                case ArtifactCategory.Flags.MEDICAL:
                    sb.Append("medical supplies inside. ");
                    break;
                case ArtifactCategory.Flags.WEAPON:
                    sb.Append("weapons inside. ");
                    break;
                case ArtifactCategory.Flags.TOOL:
                    sb.Append("tools inside. ");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return sb.ToString();
        }

        private string GetConfidence(float score)
        {
            // Bands: up to 0.1 is not confident, up to 0.5 somewhat, up to 0.75 confident, and
            // above that very confident. For example, 0.6 gives "is confident".
            if (score <= 0.1f)
            {
                return "is not confident";
            }
            if (score <= 0.5f)
            {
                return "is somewhat confident";
            }
            if (score <= 0.75f)
            {
                return "is confident";
            }
            return "is very confident";
        }


        private string GetBorderDescription(AgentWorldData reporter)
        {

            StringBuilder sb = new StringBuilder();

            // HIGH and LOW have fixed wording. The other levels list the investigated sides joined
            // with commas and "and".
            switch (RiskAversion)
            {
                case RiskAversions.HIGH:
                    sb.Append(Assigned.Living().HeSheItThey(true) + " first explored the exterior of the location from all sides");
                    break;
                case RiskAversions.LOW:
                    sb.Append(Assigned.Living().HeSheItThey(true) + " only explored the " + StartBorder.ToString().ToLower().Capitalise() + " side of the building");
                    break;
                default:
                    sb.Append(Assigned.Living().HeSheItThey(true) + " explored the exterior of the building from the " + BordersToInvestigate.Select((b => b.ToString().ToLower().Capitalise())).JoinAsString(",", "and"));
                    break;
            }

            Dictionary<Directions, int> borderCounts = Location.Town.Zombies.GetZombieBorderCounts(TargetBuilding, false);

            // Sums the zombies seen on the investigated sides only. DefaultIfEmpty makes an empty
            // border list give 0 rather than nothing.
            int totalZombiesSeenFromBorders = BordersToInvestigate.Select((dirs => new { dirs, count = borderCounts[dirs] })).Select((a => a.count)).DefaultIfEmpty(0).Sum();

            // Buckets: 0 none, 1 to 2 a few, 3 to 6 a handful, 7 to 15 several, 16 to 30 many, and
            // above that a large amount. For example, 5 zombies gives "a handful".
            if (totalZombiesSeenFromBorders <= 0)
            {
                sb.Append(", but " + Assigned.Living().HeSheItThey(true) + " didn't see any zombies outside.");
            }
            else if (totalZombiesSeenFromBorders <= 2)
            {
                sb.Append(" and saw a few zombies outside.");
            }
            else if (totalZombiesSeenFromBorders <= 6)
            {
                sb.Append(" and saw a handful of zombies outside.");
            }
            else if (totalZombiesSeenFromBorders <= 15)
            {
                sb.Append(" and saw several zombies outside.");
            }
            else if (totalZombiesSeenFromBorders <= 30)
            {
                sb.Append(" and saw many zombies outside.");
            }
            else
            {
                sb.Append(" and saw a large amount of zombies outside.");
            }
            return sb.ToString();
        }
    }
}
