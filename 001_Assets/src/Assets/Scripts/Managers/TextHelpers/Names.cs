/*
 * Picks a name at random by weight, either from an agent template's first names for a gender or
 * from its second names. With tryUnique, names in usedNames are left out of the draw; the full
 * list is drawn from when none remain or tryUnique is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;

namespace Assets.Scripts.Managers.TextHelpers
{
    public static class Names
    {
        public static string GenerateFirstName(AgentTemplate agentTemplate, GenderDemographic.Flags gender, bool tryUnique = true, HashSet<string> usedNames = null)
        {
            return GetName(tryUnique, agentTemplate.FirstNames[gender], usedNames);
        }

        public static string GenerateSecondName(AgentTemplate agentTemplate, bool tryUnique = true, HashSet<string> usedNames = null)
        {
            return GetName(tryUnique, agentTemplate.SecondNames, usedNames);
        }

        private static string GetName(bool tryUnique, Dictionary<string, int> weightedNames, HashSet<string> usedNames)
        {
            string name = null;
            if (tryUnique)
            {
                var unusedNames = (usedNames != null ? weightedNames.Where(kvp => !usedNames.Contains(kvp.Key)) : weightedNames).ToList();
                if (unusedNames.Any())
                    name = NumericUtilities.RandomElementByWeight(unusedNames, kvp => kvp.Value).Key;
            }
            // Example: with names A and B and usedNames holding A, only B is drawn; with both
            // used, the list is empty and either may be drawn again.
            return name ?? NumericUtilities.RandomElementByWeight(weightedNames, kvp => kvp.Value).Key;
        }
    }
}
