/*
 * Creates a throwaway agent in the active sector with a random gender other than NONE. Its first
 * and second names are generated with the sets of names of every agent in the sector, living and
 * dead, passed to the generator.
 */
using Dalrolin.Linq;
using Assets.Scripts.Managers.TextHelpers;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Agents
{
    public class FakeAgent : AgentWorldData
    {
        public FakeAgent()
            : base(DomainGameEntity.CurrentModel.ActiveSector.Scenario.Data.AgentTemplateManager)
        {
            var sector = DomainGameEntity.CurrentModel.ActiveSector;
            var genders = sector.Scenario.Data.AgentTemplateManager.GetDemographic<GenderDemographic>();
            // The gender must be set first, because first-name generation below reads
            // Personal.Gender.Flag.
            Personal.SetGender(genders.Where(g => g.Flag != GenderDemographic.Flags.NONE).Random());

            Identity.FirstName = Names.GenerateFirstName(Template, Personal.Gender.Flag, true,
                sector.Agents.LivingAndDead.Select(x => x.Identity.FirstName).ToHashSet());

            Identity.SecondName = Names.GenerateSecondName(Template, true,
                sector.Agents.LivingAndDead.Select(x => x.Identity.SecondName).ToHashSet());
        }
    }
}
