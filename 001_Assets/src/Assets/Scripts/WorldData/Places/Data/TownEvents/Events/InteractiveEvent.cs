/*
 * Base for events the player resolves by choosing a numbered option. The constructor seeds Options
 * from the template's simple outcomes. Subclasses then add their own outcomes, set the intro text
 * and run the chosen option through Execute.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events
{
	public abstract class InteractiveEvent : BaseEvent
	{		
		private string _introText;

		protected InteractiveEvent(BaseEventTemplate template, Location loc, IEnumerable<AgentWorldData> focalAgents) : base(template, loc, focalAgents)
		{
			// Use a basic set of options from the template - add them to whatever the default options are
		    foreach (var opt in (template as InteractiveEventTemplate).Options)
		    {
		        // Field initializers run before the base constructor, so Options already exists
		        // here; an existing entry is kept and gets the outcomes appended.
		        if (!Options.ContainsKey(opt.Key))
		            Options.Add(opt.Key, new EventOption());
		        
                Options[opt.Key].SimpleOutcomes.AddRange(opt.Value);
		    }
		}

	    public abstract void Initialise();
	    public abstract void Execute(int option = 1);
		/// <summary>
		/// Until UpdateIntroText sets a non-null value, the template's raw card text is shown.
		/// </summary>
		public string IntroText => _introText ?? (Template as InteractiveEventTemplate).RawCardText;
	    public DiaryData Diary => Town.Players.ActivePlayer.Diary;
	    public PostEventEntry DiaryEntry { get; private set; }

		internal void InitialiseEntry()
		{
			// Creates the entry only once; DiaryEntry stays null until the first call.
			if (DiaryEntry != null)
				return;
			DiaryEntry = new PostEventEntry(this, Location);
		}

	    public Dictionary<int, EventOption> Options = new Dictionary<int, EventOption>();

		public void UpdateIntroText(string text) { _introText = text; }
	}
}
