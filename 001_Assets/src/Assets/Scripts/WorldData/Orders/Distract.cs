/*
 * An order that makes noise at its location so zombies are drawn there. The player sets Intensity
 * through player commands, or it is loaded from saved option settings. Execute turns Intensity
 * into a noise level on the location, and Report writes a diary entry and then resets or ends the
 * order. The _options table links display labels to intensities and feeds both Options() and the
 * diary wording.
 */
namespace Assets.Scripts.WorldData.Orders
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Assets.Scripts.Extensions;
    using Assets.Scripts.WorldData.Agents;
    using Assets.Scripts.WorldData.Player;
    using Assets.Scripts.WorldData.Player.Diary.Categories;
    using Assets.Scripts.WorldData.Places;

    public class Distract : Order
    {
        /// <summary>
        /// Defaults to SMALL, the enum's zero value, when never set.
        /// </summary>
        public Intensities Intensity { get; set; }

        /// <summary>
        /// GetDescription looks labels up in reverse, so each intensity needs a label here;
        /// "Massive" is the label for EPIC.
        /// </summary>
        private readonly Dictionary<string, Distract.Intensities> _options = new Dictionary<string, Intensities>
                                                                                {
                                                                                    { "Small", Intensities.SMALL }, 
                                                                                    { "Large", Intensities.LARGE },
                                                                                    { "Massive", Intensities.EPIC }
                                                                                };
        public Distract(OrderTemplate template, Location loc)
            : base(template, loc)
        {

        }

        public override bool IsAvailable()
        {
            if (!base.IsAvailable()) return false;
            return true;
        }

        public override void Execute()
        {
            this.DoDistract();
        }

        public override void Report()
        {
            // With nobody assigned, no diary entry is written and the order just resets or ends.
            if (Assigned.Any() == false)
            {
                ResetOrEnd();
                return;
            }
            var sb = new StringBuilder();
            // For example, LARGE at a location named "Gas Station" gives "... created a large
            // distraction at the gas station."
            sb.AppendLine(Assigned.FirstNames(true) + " created a " + GetDescription().ToLower() + " distraction at the " + Location.Name.ToLower() + ". Zombies will be attracted to this location. ");
            
            var dEntry = new DistractEntry(Location, sb.ToString(), this.Intensity);
            SendEntryToDiary(dEntry);
            
            this.ResetOrEnd();
        }

        private void DoDistract()
        {
            // SMALL gives 0.5, LARGE 0.75, and EPIC or any other value the full 1.
            switch (this.Intensity)
            {
                case Intensities.SMALL: this.Location.Noise.SetNoise(0.5f); break;
                case Intensities.LARGE: this.Location.Noise.SetNoise(0.75f); break;
                default: this.Location.Noise.SetNoise(1f); break;
            }
        }

        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            this.RemoveAll();
        }

        public void SetDistractIntensity(PlayerController player, Intensities intensity)
        { 
            player.Commands.ChangeIntensity(this, intensity);
        }

        public Dictionary<string, Intensities> Options()
        {
            // Callers get null, not an empty dictionary, while the order is unavailable.
            if (this.IsAvailable() == false) return null;

            return _options.ToDictionary();
        }

        private string GetDescription()
        {
            // First throws if Intensity has no label in _options.
            return _options.First(x => x.Value == Intensity).Key;
        }

        public override string GetOptionSummary()
        {
            var str = new StringBuilder();

            string spread = string.Empty;
            string spreadInfo = string.Empty;

            // An intensity outside these three leaves spread empty and adds no spreadInfo line.
            if (this.Intensity == Intensities.SMALL)
            {
                spread = "small";
                spreadInfo = "Nearby zombies will drift toward this location. ";
            }
            else if (this.Intensity == Intensities.LARGE)
            {
                spread = "large";
                spreadInfo = "All nearby zombies will move toward this location. ";
            }
            else if (this.Intensity == Intensities.EPIC)
            {
                spread = "massive";
                spreadInfo = "All zombies in the town will drift toward this location. ";
            }

            str.AppendLine(Assigned.FirstNames(true) + " will create a " + spread + " distraction at the " + Location.Name.ToLower() + ". ");

            if (!string.IsNullOrEmpty(spreadInfo))
            {
                str.AppendLine(spreadInfo);
            }

            return str.ToString();
        }

        public override Dictionary<int, string> GetOptionSettings()
        {
            // Key 1 holds the enum name, such as "LARGE", which LoadOptionSettings reads back from
            // settings[0].
            return new Dictionary<int, string> { { 1, this.Intensity.ToString() } };
        }

        public override void LoadOptionSettings(string[] settings)
        {
            // Parsing ignores case but throws for text that names no member; an empty settings
            // array throws on the index.
            this.Intensity = (Intensities) System.Enum.Parse(typeof(Intensities), settings[0], ignoreCase: true);
        }

        public enum Intensities
        {
            SMALL,
            LARGE,
            EPIC,
        }
    }
}
