/*
 * Shows a tooltip describing an artifact: a title, a column of stat names, a matching column of
 * star ratings, a weight figure and a weight icon tinted for burdened or not. Show positions and
 * reveals the panel and then calls ConfigureFromArtifact. That method remembers the last artifact,
 * extra text and overweight flag, and it skips all work when a call repeats them. Hide clears
 * those remembered values so the next Show always rebuilds. The tooltip also hides itself
 * immediately whenever a LocationMapWorldGameState is deactivated. Only the height is resized,
 * using the taller of the two stat columns.
 */
namespace ZafehouseDiaries.Unity.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Scripts.WorldData.Artifacts;
    using Assets.Scripts.WorldData.Templates.Artifacts;
    using Dalrolin.Text;
    using Dalrolin.Core;
    using Dalrolin.Unity;
    using Dalrolin.Unity.GameStates;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using ZafehouseDiaries.GameStates;
    using ZafehouseDiaries.Unity.Entities;

    public class ItemDetailsTooltip : Tooltip<ItemDetailsTooltip>
    {
        #region Inspector Variables
        
        [SerializeField] private TextMeshProUGUI orderTitle;
        [SerializeField] private TextMeshProUGUI nameLines;
        [SerializeField] private TextMeshProUGUI starLines;
        [SerializeField] private TextMeshProUGUI weightText;
        [SerializeField] private Image weightIcon;
        [SerializeField] private Color disabledColour;
        [SerializeField] private Color weightIconOKColour;
        [SerializeField] private Color weightIconBurdenedColour;
        [SerializeField] private Single minHeight;
        
        #endregion
        #region Private Variables

        private String cachedDisabledColour;

        private ArtifactWorldData lastArtifact;
        private Boolean lastOverweight;
        private String lastExtraText;
        #endregion

        #region Private
        
        protected override void Start()
        {
            base.Start();
            GameStateManager.OnGameStateDeactivation += this.GameStateManager_OnGameStateDeactivation;
        }

        private void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            // A type test, so subclasses of LocationMapWorldGameState also trigger the immediate
            // hide.
            if (gameState is LocationMapWorldGameState)
            {
                Hide(true);                
            }
        }

        #endregion

        #region Public

        public static void Show(ArtifactWorldData artifact, Boolean overweight = false, String extra = "")
        {
            Instance.PositionOverMouse();
            Instance.ShowTooltip();
            Instance.ConfigureFromArtifact(artifact, overweight, extra);   
        }

        public static void Hide(Boolean immediate = false)
        {
            // Resetting the cache means a Show for the same artifact after a hide still fills the
            // texts again.
            Instance.lastArtifact = null;
            Instance.lastExtraText = null;
            Instance.lastOverweight = false;
            if (immediate)
            {
                Instance.HideTooltip(0.0f, 0f);
            }
            else
            {
                Instance.HideTooltip(0.1f, 0.1f);
            }
        }
        
        #endregion

        private Boolean ConfigureFromArtifact(ArtifactWorldData artifact, Boolean overweight, String extra)
        {     
            // The artifact is compared by reference; the false return reports that nothing was
            // rebuilt, though Show ignores the result.
            if (this.lastArtifact == artifact && extra == this.lastExtraText && overweight == this.lastOverweight)
            {
                //Settings are exactly the same.. skip a bunch of work
                return false;
            }

            this.lastArtifact = artifact;
            this.lastExtraText = extra;
            this.lastOverweight = overweight;

            if (this.cachedDisabledColour == null)
            {
                this.cachedDisabledColour = Rendering.ToHex(this.disabledColour);
            }
            
            // Example: an Accumulation of -1 shows Name, while 0 or any positive value shows
            // PluralName.
            this.orderTitle.text = artifact.Accumulation < 0 ? artifact.Name : artifact.PluralName;
            
            Dictionary<String, Single> stats;
            if (artifact.Template.PrimaryCategory == ArtifactCategory.Flags.PROTECTION)
            {
                // Protection items list their protection summary keyed by friendly name. They then
                // get an encumbrance entry built from the final encumbrance bonus scaled by 100,
                // so 0.25 becomes 25.
                stats = GeneralUtilities.ToDictionary(artifact.ProtectionSummary, x => x.Key.GetFriendlyName(), x => x.Value);
                Single weight = 0.0f;
                artifact.TryGetFinalBonus(ArtifactWorldData.FinalBonuses.ENCUMBRANCE, out weight);
                stats.Add("encumbrance", weight * 100f);
            }
            else
            {
                // Other items take their stats from GetTooltip with the effects-and-encumbrance
                // breakdown; any encumbrance entry in it is picked up by the loop below.
                stats = artifact.GetTooltip(ArtifactWorldData.ScoreBreakdown.EFFECTS_AND_ENCUMBRANCE);
            }

            Boolean foundWeight = false;
            
            // The builders are scoped with using, and their text is copied into the meshes before
            // the blocks end and the builders are disposed.
            using (var statsNameLinesBuilder = SharedStringBuilder.GetSharedStringBuilder())
            {
                using (var statsStarLinesBuilder = SharedStringBuilder.GetSharedStringBuilder())
                {
                    //Visible Stats
                    foreach (var stat in stats)
                    {
                        // The encumbrance entry, matched without regard to case, fills the weight
                        // field instead of adding a row: 0 shows '-', and 12.6 formats as '13'.
                        if(String.Equals(stat.Key, "encumbrance", StringComparison.OrdinalIgnoreCase))
                        {
                            this.weightText.text = stat.Value == 0 ? "-" : stat.Value.ToString("0");
                            foundWeight = true;
                            continue;
                        }

                        // Zero-valued stats are left out. Each kept stat appends one line to both
                        // builders, so names and stars stay on matching rows.
                        if (stat.Value != 0)
                        {
                            statsNameLinesBuilder.StringBuilder.AppendFormat("{0}\n", stat.Key);
                            String starText = SurvivorManagerUserInterfaceObject.GenerateStarRatingText(stat.Value);
                            statsStarLinesBuilder.StringBuilder.AppendFormat("{0}\n", starText);
                        }
                    }

                    // Extra text goes only in the names column, after any stat lines with
                    // AppendLines(1) between them, and it gets no star line.
                    if (!String.IsNullOrEmpty(extra))
                    {
                        if (statsNameLinesBuilder.Length > 0)
                        {
                            statsNameLinesBuilder.AppendLines(1);
                        }
                        statsNameLinesBuilder.Append(extra);
                    }
                    
                    // Trimmed before copying, because every stat line was appended with a trailing
                    // newline.
                    this.nameLines.text = statsNameLinesBuilder.TrimEnd().ToString();
                    this.starLines.text = statsStarLinesBuilder.TrimEnd().ToString();                 
                }
            }

            // Without an encumbrance entry the weight field shows '-' rather than keeping the
            // previous artifact's value.
            if (!foundWeight)
            {
                this.weightText.text = "-";
            }

            // Meshes are rebuilt so the bounds read below match the new texts.
            this.orderTitle.ForceMeshUpdate();
            this.nameLines.ForceMeshUpdate();
            this.weightText.ForceMeshUpdate();   
            this.starLines.ForceMeshUpdate();
            this.weightIcon.color = overweight ? this.weightIconBurdenedColour : this.weightIconOKColour;
            
            //Resize
            Single newHeight = minHeight +  Mathf.Max(this.nameLines.bounds.size.y, this.starLines.bounds.size.y);
            // Example: minHeight 30 with a names column 60 tall and a stars column 58 tall gives
            // 90. With no stat lines and no extra text, the height is fixed at 64 instead.
            if (String.IsNullOrEmpty(this.nameLines.text))
            {
                newHeight = 64;
            }
            this.RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
            return true;

        }
    }
}
