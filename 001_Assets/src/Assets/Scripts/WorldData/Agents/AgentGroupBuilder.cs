/*
 * Builds a player's starting survivor group and equips it. CreateGroupFromCustomGroup or
 * CreateNewGroup first registers agents with the PlayerController. Each then runs the same
 * sequence of passes: gender, names, occupations, other demographics, prejudices and finally
 * relationships. Later passes read what earlier ones set: demographic restrictions come from the
 * occupation, prejudices match on demographics, and relationships are set after prejudices.
 * AddToSector places registered survivors in rooms of buildings far from the town centre.
 * AddStartingProtectionGear and AddStartingFirearms hand out items in numbers that depend on the
 * weapon-limit difficulty state and the scenario label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Misc;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Core;
using Dalrolin.Unity;
using UnityEngine;

namespace Assets.Scripts.WorldData.Agents {
	/// <summary>
	/// Holds no fields; every method works on the controller, agents or templates passed in, or on
	/// the global DataManager.Instance templates.
	/// </summary>
	public static class AgentGroupBuilder {
        /// <summary>
        /// Builds the group from a CustomGroup and tops it up to the starting count. Pool agents
        /// fill the shortfall first, and fresh agents are created only when the pool runs out. Only
        /// the fresh agents go into newlyCreated, so names, occupations and prejudices are assigned
        /// to them alone, while gender, misc demographics and relationships run over the whole
        /// group.
        /// </summary>
        public static void CreateGroupFromCustomGroup(PlayerController controller, CustomGroup group) {
			
			int survivorCount = controller.StartProfile.StartingSurvivors.ComputeValueBetween();
			// The tech demo build replaces the profile's count with exactly three survivors.
			if (Game.Build == Game.Builds.TechDemo) {
				survivorCount = 3;
			}
			
            // The group's own template agents, kept so that the pool filter below can leave them
            // out.
            HashSet<AgentWorldData> usedGroupTemplates = group.Agents.ToHashSet();
            // Takes the first survivorCount results of CloneForGame, so members past that count
            // are not used.
            var selectedFromGroup = group.CloneForGame().Take(survivorCount).ToList();
            foreach(AgentWorldData a in selectedFromGroup) {
                AgentGroupBuilder.AddAgentToGroup(a, controller);
            }
            var newlyCreated = new List<AgentWorldData>();
            // The count is taken against everything now registered with the controller, so
            // survivors present before this call also shrink the shortfall. Example: a count of 5
            // with 3 registered gives 2 needed; 5 or more registered skips top-up.
            int numNeeded = survivorCount - controller.Survivors.Count;
            if (numNeeded > 0) {

                // Candidate fill-ins are custom agents from the scenario's pool, queried with the
                // full names of the selected members, shuffled, minus the group's own templates,
                // and capped at numNeeded.
                var possibleNewAgents = controller.CurrentSector.Scenario.Data.AgentTemplateManager
                    .GetCustomAgentsInPool(selectedFromGroup.Select(x => x.Identity.FullName).ToHashSet())
                    .Shuffle().ToList().
                    Where(c => !usedGroupTemplates.Contains(c)).Take(numNeeded).ToList();
                for (int i = 0; i < numNeeded; ++i) {
                    AgentWorldData agentWorldData;
                    // Each candidate is removed after use, so no pool agent is cloned twice.
                    if (possibleNewAgents.Any()) {
                        var fallback = possibleNewAgents.First();
                        possibleNewAgents.Remove(fallback);
                        agentWorldData = fallback.CloneAgent();
                    } else {
                        // Once the pool is empty, a fresh agent is made and recorded in
                        // newlyCreated for the later subgroup passes.
                        agentWorldData = CreateNewAgent(controller.CurrentSector.Scenario.Data.AgentTemplateManager.SurvivorTemplate, controller.CurrentSector.Scenario.Data.AgentTemplateManager);
                        newlyCreated.Add(agentWorldData);
                    }

                    AgentGroupBuilder.AddAgentToGroup(agentWorldData, controller);
                }

            }
            AgentGroupBuilder.AssignGender(controller);
			// Null exclusion sets make AssignNames seed them from every registered survivor, so
			// fresh names avoid those of the cloned members.
			AgentGroupBuilder.AssignNames(controller, null, null, newlyCreated);
			AgentGroupBuilder.AssignOccupations(controller, newlyCreated);
            AgentGroupBuilder.AssignMiscDemographics(controller);
			AgentGroupBuilder.AssignPrejudices(controller, newlyCreated);
			AgentGroupBuilder.AssignRelationships(controller);
		}

        /// <summary>
        /// Builds a group entirely from fresh agents. It throws if the controller already has
        /// survivors, so it only fills an empty group. A supplied count is still replaced by three
        /// in the tech demo build, and every pass then runs over the whole group.
        /// </summary>
        public static void CreateNewGroup(PlayerController controller, AgentTemplate template, int? count = null) {
            if (controller.Survivors.Any()) {
                throw new Exception("Can't create group; referenced collection is not empty");
            }

            count = count ?? controller.StartProfile.StartingSurvivors.ComputeValueBetween();
            if (Game.Build == Game.Builds.TechDemo) {
                count = 3;
            }

            for (int i = 0; i < count; ++i) {
                AgentGroupBuilder.AddAgentToGroup(AgentGroupBuilder.CreateNewAgent(template,controller.CurrentSector.Scenario.Data.AgentTemplateManager), controller);
            }

            AgentGroupBuilder.AssignGender(controller);
			AgentGroupBuilder.AssignNames(controller);
            AgentGroupBuilder.AssignOccupations(controller);
            AgentGroupBuilder.AssignMiscDemographics(controller);
			AgentGroupBuilder.AssignPrejudices(controller);
			AgentGroupBuilder.AssignRelationships(controller);
		}

        /// <summary>
        /// Returns a new, blank AgentWorldData tied to the given template manager; the Assign
        /// passes fill in its details.
        /// </summary>
        public static AgentWorldData CreateNewAgent(AgentTemplate template, AgentTemplateManager templates) {
            return new AgentWorldData(templates);
        }

        /// <summary>
        /// An agent already owned by this controller is not registered again.
        /// </summary>
        public static void AddAgentToGroup(AgentWorldData agent, PlayerController controller) {
            if (agent.Controller == controller) {
                return;
            }

            controller.RegisterSurvivor(agent);
        }

        public static void AssignGender(PlayerController controller) {
            foreach(AgentWorldData survivor in controller.Survivors) {
                AgentGroupBuilder.AssignGender(survivor);
            }
        }

        /// <summary>
        /// Only an agent with no gender gets one, by a coin toss between the first FEMALE and the
        /// first MALE option. First throws if either flag is missing. The options come from the
        /// global templates, not from the scenario's.
        /// </summary>
        public static void AssignGender(AgentWorldData s) {
            var genderOptions = DataManager.Instance.DataTemplates.AgentTemplateManager
                .GetDemographic<GenderDemographic>();
            if (s.Personal.Gender == null) {
                s.Personal.SetGender(Coin.Toss() ? genderOptions.First(g => g.Flag == GenderDemographic.Flags.FEMALE) : genderOptions.First(g => g.Flag == GenderDemographic.Flags.MALE));  
            }
        }

        /// <summary>
        /// Names the subgroup, or every survivor, while avoiding the names in the exclusion sets. A
        /// set that is not supplied is seeded from the names already held by all registered
        /// survivors. Supplied sets are changed in place.
        /// </summary>
        public static void AssignNames(PlayerController controller, HashSet<string> excludedFirstNames = null, HashSet<string> excludedSecondNames = null, IEnumerable<AgentWorldData> subgroup = null) {
            var target = subgroup ?? controller.Survivors;
            excludedFirstNames = excludedFirstNames ??
                                 controller.Survivors.Where(s => s.Identity.FirstName != null).Select(s => s.Identity.FirstName).ToHashSet();

            excludedSecondNames = excludedSecondNames ?? controller.Survivors
                .Where(s => s.Identity.SecondName != null).Select(s => s.Identity.SecondName).ToHashSet();
			foreach(AgentWorldData s in target) {
				s.Template.AssignName(s, excludedFirstNames, excludedSecondNames);
				// Each new name is added right after it is given, so later agents in the same loop
				// avoid it too.
				excludedFirstNames.Add(s.Identity.FirstName);
                excludedSecondNames.Add(s.Identity.SecondName);
			}
        }

        /// <summary>
        /// Puts every survivor in a random room of a chosen building, and throws on an empty
        /// candidate set. Candidates are shuffled and then sorted farthest first from the town
        /// centre. Because the sort is stable, the shuffle only decides ties in distance. The first
        /// OccupiedBuildings of them are kept as preferred locations.
        /// </summary>
        public static void AddToSector(PlayerController controller, HashSet<Location> candidateLocations) {
			if (!candidateLocations.Any()) {
				throw new Exception("Can't add survivors to sector, no candidate locations");
			}

			var availableLocation = candidateLocations.Shuffle().ToList().Select(loc => new {
				loc,
				townCentreDistance = (Vector3.Distance(loc.Spatial.GetCentre(), controller.CurrentSector.TownMap.TownCentre.ToVector3()))
			}).OrderByDescending(a => a.townCentreDistance).Select(a => a.loc);
            var preferredLocations = availableLocation.Take(controller.StartProfile.OccupiedBuildings).ToList();
            for (int i = 0; i < controller.Survivors.Count; ++i) {
	            var survivor = controller.Survivors.ElementAt(i);
                // The building for each survivor is picked by its index i through ElementAtMod;
                // the room within it is a random partition flagged IsRoom.
                var loc = preferredLocations.ElementAtMod(i);
                survivor.Place.MoveTo(loc.Hierarchy.Children.Cast<Partition>().Where(r => r.IsRoom).Random());
            }
        }

        /// <summary>
        /// Logs a message and looks up the first agent in the sector and that agent's location;
        /// First throws when the sector has no agents.
        /// </summary>
        public static void DebugCustomiseStart(PlayerController player) {
            Debugging.Log("CUSTOMISING DEBUG TOWN...");
	        var demoAgent = player.CurrentSector.Agents.AgentsHere.First();
	        var demoLocation = demoAgent.Place.CurrentLocation;
        }


        /// <summary>
        /// Gives protection items from non-virtual, non-historical PROTECTION templates to the
        /// first maxProts agents in the sector, not to controller.Survivors. Scenarios labelled
        /// NONE force the WEAPON_LIMIT state to OFF. OFF gives one item per agent. EASIER scales
        /// the agent count by a random factor between 0.5 and 1 and rounds up: 4 agents at 0.6
        /// gives ceil(2.4) = 3. DEFAULT gives 0 or 1 by coin toss, and HARDER gives none.
        /// </summary>
        public static void AddStartingProtectionGear(PlayerController player) {
            var sector = player.CurrentSector;
            var availableProts = sector.Scenario.Data.ArtifactTemplates.GetTemplatesOfCategory(ArtifactCategory.Flags.PROTECTION).Where(template => !template.HasProperty(ComponentTemplate.Flags.VIRTUAL) && !template.HasProperty(ComponentTemplate.Flags.HISTORICAL)).ToList();
            var visible = player.CurrentSector.Scenario.Data.ArtifactTemplates.GetConcealmentState(ConcealmentState.Flags.VISIBLE);
			var maxProts = 0;
            var agentCount = sector.Agents.AgentsHere.Count;
			var diffFlag = player.Difficulty.GetState(DiffOption.DiffFlags.WEAPON_LIMIT);
            if (player.CurrentSector.Scenario.GetTemplate().Label == ScenarioTemplate.Labels.NONE) {
                diffFlag = DiffOption.States.OFF;
            }
			switch (diffFlag)
			{
				case DiffOption.States.OFF:
					maxProts = agentCount;
					break;
				case DiffOption.States.EASIER:
					float easeFactor = Rng.Range(0.5f, 1f);
					maxProts = (int) Math.Ceiling(agentCount * easeFactor);
					break;
				case DiffOption.States.DEFAULT:
					maxProts = Coin.Toss() ? 0 : 1;
					break;
				case DiffOption.States.HARDER:
					maxProts = 0;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

            // A zero count ends the method early, so no item is created for HARDER or for a
            // DEFAULT toss of 0.
            if (maxProts <= 0) {
	            return;
            }
            // Each item is registered at the agent's current location, set visible, and assigned
            // to the agent's SECONDARY slot.
            foreach (var agent in sector.Agents.AgentsHere.Take(maxProts).ToList()) {
                var newProt = new ArtifactWorldData(availableProts.Random(), true);
                ArtifactData.AddNewArtifact(newProt, agent.Place.CurrentLocation, true);
                newProt.Concealment = visible;
			    agent.Inventory.Assign(InventoryData.Slots.SECONDARY, newProt);
            }

        }

        /// <summary>
        /// Uses the same counting scheme for weapons. Candidates are non-virtual, non-historical
        /// WEAPON templates with a SNIPING final bonus and a base quality of at most 3. In
        /// KILL_SWITCH scenarios they must also be named exactly "Assault rifle". DEFAULT here
        /// gives 1 or 3 rather than 0 or 1.
        /// </summary>
        public static void AddStartingFirearms(PlayerController player) {
			var sector = player.CurrentSector;
            List<ArtifactTemplate> availableFirearms = new List<ArtifactTemplate>();
            if (player.CurrentSector.Scenario.GetTemplate().Label == ScenarioTemplate.Labels.KILL_SWITCH) {
                availableFirearms = sector.Scenario.Data.ArtifactTemplates.GetTemplatesOfCategory(ArtifactCategory.Flags.WEAPON).Where(template => template.BaseFinalBonuses.ContainsKey(ArtifactWorldData.FinalBonuses.SNIPING) && !template.HasProperty(ComponentTemplate.Flags.VIRTUAL) &&  (int) template.GetBaseQuality() <= 3 && !template.HasProperty(ComponentTemplate.Flags.HISTORICAL) && template.Name.Equals("Assault rifle")).ToList();
            }else{
                availableFirearms = sector.Scenario.Data.ArtifactTemplates.GetTemplatesOfCategory(ArtifactCategory.Flags.WEAPON).Where(template => template.BaseFinalBonuses.ContainsKey(ArtifactWorldData.FinalBonuses.SNIPING) && !template.HasProperty(ComponentTemplate.Flags.VIRTUAL) && (int) template.GetBaseQuality() <= 3  && !template.HasProperty(ComponentTemplate.Flags.HISTORICAL)).ToList();
            }
            var availableAmmos = sector.Scenario.Data.ArtifactTemplates.GetTemplatesOfCategory(ArtifactCategory.Flags.AMMUNITION);
            var visible = player.CurrentSector.Scenario.Data.ArtifactTemplates.GetConcealmentState(ConcealmentState.Flags.VISIBLE);
            var maxFireArms = 0;
            var agentCount = sector.Agents.AgentsHere.Count;
            var diffFlag = player.Difficulty.GetState(DiffOption.DiffFlags.WEAPON_LIMIT);
            // FORCE KILL SWITCH SPECIAL CALCULATION
            if (player.CurrentSector.Scenario.GetTemplate().Label == ScenarioTemplate.Labels.NONE || player.CurrentSector.Scenario.GetTemplate().Label == ScenarioTemplate.Labels.KILL_SWITCH) {
                // For NONE and KILL_SWITCH scenarios this makes every agent present receive a
                // firearm.
                diffFlag = DiffOption.States.OFF;
            }
            switch (diffFlag) {
	            case DiffOption.States.OFF:
		            maxFireArms = agentCount;
		            break;
	            case DiffOption.States.EASIER:
		            float easeFactor = Rng.Range(0.5f, 1f);
		            maxFireArms = (int)Math.Ceiling(agentCount * easeFactor);
		            break;
	            case DiffOption.States.DEFAULT:
		            maxFireArms = Coin.Toss() ? 1 : 3;
		            break;
	            case DiffOption.States.HARDER:
		            maxFireArms = 0;
		            break;
	            default:
		            throw new ArgumentOutOfRangeException();
            }

            if (maxFireArms <= 0) {
	            return;
            }

            // Take caps the count at the agents present, so DEFAULT's 3 with two agents arms both.
            // Each firearm goes to the PRIMARY slot. Its ammo is the first AMMUNITION template
            // with a component listed as a consumable of the firearm's components, and none
            // throws. The ammo gets an ACCUMULATION value from Rng.Range(25, 75) and is placed at
            // the agent's location, not in an inventory slot.
            foreach (var agent in sector.Agents.AgentsHere.Take(maxFireArms).ToList()) {
                var firearm = new ArtifactWorldData(availableFirearms.Random(), true);
                ArtifactData.AddNewArtifact(firearm, agent.Place.CurrentLocation, true);
                firearm.Concealment = visible;
                agent.Inventory.Assign(InventoryData.Slots.PRIMARY, firearm);
                var consumableComponents = firearm.Template.GetComponentTemplates().Keys
                    .SelectMany(cT => cT.Consumables, (cT, consumable) => consumable).ToHashSet();
                var firstAmmo = availableAmmos.FirstOrDefault(a => a.GetComponentTemplates().Keys.Any(c => consumableComponents.Contains(c)));
                if (firstAmmo == null) {
                    throw new Exception("Couldn't find ammo for sniping item: " + firearm.Name + " - make sure it has a firing mechanism (rifle, pistol etc)");
                }
                var newAmmo = new ArtifactWorldData(firstAmmo, true);
                newAmmo.SetPropertyValue(ComponentTemplate.Flags.ACCUMULATION, Rng.Range(25, 75));
                newAmmo.Concealment = visible;
                ArtifactData.AddNewArtifact(newAmmo, agent.Place.CurrentLocation, true);
            }
        }

		/// <summary>
		/// Resets all relationships and sets every ordered pair to NEUTRAL, including each survivor
		/// paired with itself. DriftRelationshipsToPrejudice then adjusts them, and every pair of
		/// distinct survivors is clamped into the profile's StartingRelationships range. Both
		/// builders call this after AssignPrejudices.
		/// </summary>
		public static void AssignRelationships(PlayerController controller) {
			controller.Social.ResetRelationships();
			foreach (var starting in controller.Survivors) {
				foreach (var other in controller.Survivors) {
					controller.Social.SetRelationship(starting, other, SocialData.RelationshipStates.NEUTRAL);
				}
			}
			controller.Social.DriftRelationshipsToPrejudice(controller.Survivors);

			foreach (var starting in controller.Survivors) {
				foreach (var other in controller.Survivors) {
					if (starting != other) {
						var relationshipValue = controller.Social.GetRelationship(starting, other);
						relationshipValue = controller.StartProfile.StartingRelationships.Clamp(relationshipValue);
						controller.Social.SetRelationship(starting, other, relationshipValue);
					}
				}
			}
		}

        /// <summary>
        /// Gives each agent in the subgroup, or every survivor, an occupation and rolled base
        /// values. TryGetUniqueOccupation is called once per agent and checks the occupations
        /// registered survivors already hold. Each assignment therefore narrows the unused choices
        /// for the next agent.
        /// </summary>
        public static void AssignOccupations(PlayerController controller, IEnumerable<AgentWorldData> subGroup = null) {
            var source = subGroup ?? controller.Survivors;
            foreach (var a in source) {
                AssignOccupation(a, TryGetUniqueOccupation(controller));
            }
        }

        /// <summary>
        /// Picks from the scenario's AvailableOccupations, using only entries with a positive
        /// weight, and throws if none remain. Occupations no registered survivor holds are chosen
        /// first, by weighted random choice. Once all are held it picks by weight from the full
        /// list, so duplicates appear only then. Example: weights A=3 and B=1 with A already held
        /// always yields B.
        /// </summary>
        private static Occupation TryGetUniqueOccupation(PlayerController controller) {
            var availableOccupations =
                controller.CurrentSector.Scenario.GetTemplate().Startup.AvailableOccupations.Where(occ => occ.Value > 0).ToList();
            if (!availableOccupations.Any()) {
                throw new Exception("No occupations available for this scenario: " + controller.CurrentSector.Scenario.GetTemplate().Label);
            }
            var unused = availableOccupations.Where(aOcc => !controller.Survivors.Any(s => s.Personal.Occupation == aOcc.Key)).ToList();
            if (unused.Any()) {
                return NumericUtilities.RandomElementByWeight(unused, x => x.Value).Key;
            }
            return NumericUtilities.RandomElementByWeight(availableOccupations, x => x.Value).Key;
        }

        /// <summary>
        /// Lists every occupation key of the DEADLINE scenario template, zero-weight entries
        /// included.
        /// </summary>
        public static List<Occupation> GetRegularOccupations() {
            return DataManager.Instance.DataTemplates.ScenarioTemplateManager.GetScenario(ScenarioTemplate.Labels.DEADLINE).Startup.AvailableOccupations.Keys.ToList();
        }

        /// <summary>
        /// Picks its own occupation and reads stat templates from the current scenario's data; the
        /// overload below uses the global DataManager templates instead.
        /// </summary>
        public static void AssignOccupation(PlayerController controller, AgentWorldData a) {
            var randomTemplateOccupation = TryGetUniqueOccupation(controller);
            a.Personal.Occupation = randomTemplateOccupation;
            foreach (var p in GetVawgFromOccupation(randomTemplateOccupation, controller.CurrentSector.Scenario.Data)) {
                a.Personal.SetBaseVawg(p.Key, p.Value);
            }
        }

        /// <summary>
        /// Sets the occupation, then overwrites the agent's base value for each flag with a fresh
        /// roll from GetVawgFromOccupation.
        /// </summary>
        public static void AssignOccupation(AgentWorldData a, Occupation occ) {
            a.Personal.Occupation = occ;
            foreach (var p in GetVawgFromOccupation(occ, DataManager.Instance.DataTemplates)) {
                a.Personal.SetBaseVawg(p.Key, p.Value);
            }
        }

        public static void AssignMiscDemographics(PlayerController controller) {
            foreach (var s in controller.Survivors) {
                AgentGroupBuilder.AssignMiscDemographics(s);
            }
        }

        /// <summary>
        /// Fills only demographics that are still null, so preset values are kept. Wealth, age,
        /// appearance and education come from the occupation's restrictions for that type when it
        /// lists any, and otherwise from every demographic of that type. The occupation must
        /// already be set, which is why AssignOccupations runs first in both builders.
        /// </summary>
        public static void AssignMiscDemographics(AgentWorldData s) {
            var templates = DataManager.Instance.DataTemplates.AgentTemplateManager;
            if (s.Personal.Wealth == null) {
                var options = s.Personal.Occupation.GetDemographicRestrictions<WealthDemographic>();
                s.Personal.Wealth = options.Any()
                    ? options.Random()
                    : templates.GetDemographic<WealthDemographic>().Random();
            }
            if (s.Personal.AgeGroup == null) {
                var options = s.Personal.Occupation.GetDemographicRestrictions<AgeDemographic>();
                s.Personal.AgeGroup =  options.Any()
                    ? options.Random()
                    : templates.GetDemographic<AgeDemographic>().Random();
            }
            if (s.Personal.Appearance == null) {
                var options = s.Personal.Occupation.GetDemographicRestrictions<AppearanceDemographic>();
                s.Personal.Appearance =  options.Any()
                    ? options.Random()
                    : templates.GetDemographic<AppearanceDemographic>().Random();
            }
            if (s.Personal.Education == null) {
                var options = s.Personal.Occupation.GetDemographicRestrictions<EducationDemographic>();
                s.Personal.Education = options.Any() ? options.Random() : templates.GetDemographic<EducationDemographic>().Random();
            }
            if (s.Personal.Sexuality == null) {
                var options = s.Personal.Occupation.GetDemographicRestrictions<SexualityDemographic>();
                // Sexuality goes through GetSexualityDemographic, which weights the straight
                // option instead of choosing uniformly.
                s.Personal.Sexuality = options.Any() ? GetSexualityDemographic(options) : GetSexualityDemographic(templates.GetDemographic<SexualityDemographic>());
            }
        }

        /// <summary>
        /// Throws unless a STRAIGHT option is among the candidates. With probability heteroChance,
        /// 0.75 by default, it returns the first STRAIGHT option; otherwise it returns a random
        /// non-STRAIGHT option.
        /// </summary>
        private static SexualityDemographic GetSexualityDemographic(IEnumerable<SexualityDemographic> options, float heteroChance = 0.75f) {
            if (!options.Any(o => o.Flag == SexualityDemographic.Flags.STRAIGHT)) {
                throw new Exception("No straight sexuality in demographic");
            }

            if (Rng.Value < heteroChance) {
                return options.First(o => o.Flag == SexualityDemographic.Flags.STRAIGHT);
            }

            return options.Where(o => o.Flag != SexualityDemographic.Flags.STRAIGHT).Random();
        }

        /// <summary>
        /// The budget is ceil(survivor count × SURVIVOR_PREJUDICES modifier), so 5 survivors at 0.5
        /// gives ceil(2.5) = 3. Each survivor in turn rolls against the scenario's PrejudiceChance.
        /// A passing roll spends one from the budget even if that survivor is then skipped, whether
        /// for an existing or forced prejudice or for no match.
        /// </summary>
        public static void AssignPrejudices(PlayerController controller, IEnumerable<AgentWorldData> subGroup = null) {
            var templates = controller.CurrentSector.Scenario.Data.AgentTemplateManager;
            var assignedPrejudiceCategories = new HashSet<Demographic.Categories>();
            int prejudicesTotal = (int)Math.Ceiling((controller.Survivors.Count *
                                     controller.Difficulty.GetModifier(
                                         DiffOption.DiffFlags.SURVIVOR_PREJUDICES)));
            foreach (var survivor in (subGroup ?? controller.Survivors).ToList()) {
                if (prejudicesTotal <= 0) {
                    break;
                }

                if (Rng.Value > controller.CurrentSector.Scenario.GetTemplate().Startup.PrejudiceChance) {
                    continue;
                }
                --prejudicesTotal;
                if (survivor.Personal.Prejudice != null || survivor.Personal.ForcedPrejudice != null) {
                    continue;
                }
                var others = controller.Survivors.Where(x => x != survivor).Shuffle().ToList();
                var survivorDemogs = survivor.Personal.Demographics;
                // A match must be held through one of the survivor's demographics and target a
                // demographic some other survivor has. Sorting false before true puts prejudices
                // whose target category is still unused first.
                var prejudice = templates.GetPrejudices().Where(prej => survivorDemogs.Contains(prej.HolderDemographic) && others.Any(o => o.Personal.Demographics.Contains(prej.TargetDemographic))).Shuffle().OrderBy(prej => assignedPrejudiceCategories.Contains(prej.TargetDemographic.Category)).FirstOrDefault();
                // A lone survivor has no one to target, so any prejudice matching its own
                // demographics is taken instead.
                if (controller.Survivors.Count == 1) {
                    prejudice = templates.GetPrejudices().Where(prej => survivor.Personal.Demographics.Contains(prej.HolderDemographic)).Random();
                }

                if (prejudice == null) {
                    continue;
                }
                survivor.Personal.Prejudice = prejudice;
                assignedPrejudiceCategories.Add(prejudice.TargetDemographic.Category);
            }
        }

        /// <summary>
        /// Gives the agent one prejudice only while the agent plus the others hold fewer prejudices
        /// than ceil(set size × SURVIVOR_PREJUDICES modifier). The match must come from the agent's
        /// demographics and target a demographic of another agent. If nothing fits, nothing
        /// changes; otherwise any prejudice the agent already has is replaced.
        /// </summary>
        public static void AssignPrejudice(PlayerController controller, AgentWorldData agent, IEnumerable<AgentWorldData> otherAgents) {
            var others = otherAgents.Where(o => o != agent).ToHashSet();
            var setOfOthers = others.ToHashSet();
            setOfOthers.Add(agent);
            var prejudicesTotal = (int)Math.Ceiling((setOfOthers.Count() *
                                                     controller.Difficulty.GetModifier(
                                                         DiffOption.DiffFlags.SURVIVOR_PREJUDICES)));
            if (setOfOthers.Count(a => a.Personal.Prejudice != null) >= prejudicesTotal) {
                return;
            }
            var survivorDemogs = agent.Personal.Demographics;
            var prejudice = controller.CurrentSector.Scenario.Data.AgentTemplateManager.GetPrejudices().ToList().Shuffle().Where(prej => survivorDemogs.Contains(prej.HolderDemographic) && others.Any(o => o.Personal.Demographics.Contains(prej.TargetDemographic))).FirstOrDefault();
            if (prejudice == null) {
                return;
            }
            agent.Personal.Prejudice = prejudice;
        }

        /// <summary>
        /// Picks one of the agent's matching prejudices without regard to other agents or any
        /// budget.
        /// </summary>
        public static void AssignPrejudice(AgentWorldData agent) {
            var prejudice = GetPrejudicesForAgent(agent).Random();
            if (prejudice == null) {
                return;
            }
            agent.Personal.Prejudice = prejudice;
        }

        /// <summary>
        /// Returns, in shuffled order, every prejudice from the global templates whose holder
        /// demographic the agent has.
        /// </summary>
        public static List<Prejudice> GetPrejudicesForAgent(AgentWorldData agent) {
            var templates = DataManager.Instance.DataTemplates.AgentTemplateManager;
            var prejudice = templates.GetPrejudices().ToList().Shuffle().Where(prej => agent.Personal.Demographics.Contains(prej.HolderDemographic)).ToList();
            return prejudice;
        }

        /// <summary>
        /// Returns the first core occupation, in shuffled order, that fits all four of VIGOR,
        /// ACUITY, WITS and GRIT. For each stat, the occupation's bias flag must be among the flags
        /// Bias.BiasMatches reports for the agent's value within that stat's MinMax range. It
        /// throws when no occupation fits.
        /// </summary>
        public static Occupation GetOccupationFromVawg(AgentWorldData agent, ModuleTemplates moduleTemplates) {
            var agentTemplates = moduleTemplates.AgentTemplateManager;
            foreach (var occ in agentTemplates.GetCoreOccupations(true).Shuffle().ToList()) {
			
                if (Bias.BiasMatches(agent.Personal.Vigor, agentTemplates.GetVawg(Vawg.Flags.VIGOR).MinMax).Contains(occ.GetVawgBias(Vawg.Flags.VIGOR).Flag) &&
                    Bias.BiasMatches(agent.Personal.Acuity, agentTemplates.GetVawg(Vawg.Flags.ACUITY).MinMax).Contains(occ.GetVawgBias(Vawg.Flags.ACUITY).Flag) &&
                    Bias.BiasMatches(agent.Personal.Wits, agentTemplates.GetVawg(Vawg.Flags.WITS).MinMax).Contains(occ.GetVawgBias(Vawg.Flags.WITS).Flag) &&
                    Bias.BiasMatches(agent.Personal.Grit, agentTemplates.GetVawg(Vawg.Flags.GRIT).MinMax).Contains(occ.GetVawgBias(Vawg.Flags.GRIT).Flag)
                    ) {
                    return occ;
                }
            }
            throw new Exception("Couldn't find occupation for vawg stats: ");
        }
	    /// <summary>
	    /// Rolls one base value for every Vawg.Flags enum value. Each starts at 0, then
	    /// Bias.Generate draws a value from the occupation's bias flag within that stat's MinMax,
	    /// and the result is cast to int. The keys are copied to a list before the loop writes to
	    /// the dictionary, and shuffling them only changes the order of the draws.
	    /// </summary>
	    public static Dictionary<Vawg.Flags, int> GetVawgFromOccupation(Occupation occ, ModuleTemplates moduleTemplates) {
		    var agentTemplates = moduleTemplates.AgentTemplateManager;
		    var values = new Dictionary<Vawg.Flags, int>();
		    foreach (var vawg in (Vawg.Flags[])System.Enum.GetValues(typeof(Vawg.Flags))) {
			    values[vawg] = 0;
		    }
		    foreach (var type in values.Keys.ToList().Shuffle().ToList()) {
			    var bias = occ.GetVawgBias(type);
			    var minMax = agentTemplates.GetVawg(type).MinMax;
			    values[type] = (int)Bias.Generate(bias.Flag, minMax.Min, minMax.Max);
		    }

		    return values;
	    }
	}
}
