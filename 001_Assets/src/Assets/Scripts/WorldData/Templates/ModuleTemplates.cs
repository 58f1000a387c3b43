/*
 * Bundles one instance of each template manager so the rest of the game reaches every template
 * kind through a single object. The managers are built by field initializers, which run on
 * construction even though they are written below the methods. The artifact, place, agent and
 * order managers get named main tables, and the scenario, misc and event managers get
 * string.Empty. Both methods work only with the agent and artifact managers, to clear or report
 * custom-pack content.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Unity;
using System.Text;

namespace Assets.Scripts.WorldData.Templates
{
	public class ModuleTemplates
	{
		/// <summary>
		/// Only agent and artifact custom content is cleared; the other managers keep what they
		/// hold.
		/// </summary>
		public void ClearCustomContent()
		{
			this.AgentTemplateManager.ClearCustomContent();
			this.ArtifactTemplates.ClearCustomContent();
		}

		/// <summary>
		/// Writes a heading per section followed by one " - " line per item, then logs the whole
		/// report in a single Debugging.Log call; an empty section still prints its heading.
		/// </summary>
		public void OutputCustomContent()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("CUSTOM CONTENT LOAD REPORT");
			stringBuilder.AppendLine("Agents");
			foreach (AgentWorldData agentWorldData in this.AgentTemplateManager.GetCustomAgents())
			{
				stringBuilder.AppendLine(" - " + agentWorldData.CustomDataPackFile + " - " + agentWorldData.Identity.FullName);
			}
			stringBuilder.AppendLine("Occupations");
			foreach (Occupation occupation in this.AgentTemplateManager.GetCustomOccupations())
			{
				stringBuilder.AppendLine(" - " + occupation.CustomSourceFile + " - " + occupation.Name);
			}
			stringBuilder.AppendLine("Artifacts");
			foreach (ArtifactTemplate artifactTemplate in this.ArtifactTemplates.GetCustomArtifacts())
			{
				// string.Concat over objects calls ToString on each element and treats null as
				// empty, so a missing file name does not throw here.
				stringBuilder.AppendLine(string.Concat(new object[]
				{
					" - ",
					artifactTemplate.CustomSourceFilename,
					" - ",
					artifactTemplate.Name,
					" - start count ",
					artifactTemplate.ForceStartLocationDistribution
				}));
			}
			stringBuilder.AppendLine("Groups");
			foreach (CustomGroup customGroup in this.AgentTemplateManager.GetGroups())
			{
				stringBuilder.AppendLine(string.Concat(new object[]
				{
					" - ",
					customGroup.DbRef,
					" - ",
					customGroup.Name,
					" - agents: ",
					customGroup.Agents.FirstNames(true)
				}));
			}
			Debugging.Log(stringBuilder.ToString(), Debugging.MessageTypes.Default);
		}

		public ScenarioTemplateManager ScenarioTemplateManager = new ScenarioTemplateManager(string.Empty);

		public MiscTemplateManager MiscTemplates = new MiscTemplateManager(string.Empty);

		public EventTemplateManager EventTemplateManager = new EventTemplateManager(string.Empty);

		public ArtifactTemplateManager ArtifactTemplates = new ArtifactTemplateManager("artifacts");

		public PlaceTemplateManager PlaceTemplates = new PlaceTemplateManager("places");

		public AgentTemplateManager AgentTemplateManager = new AgentTemplateManager("agents");

		public OrderTemplateManager OrderTemplateManager = new OrderTemplateManager("orders");
	}
}
