/*
 * Shows one agent effect, either an injury or a modifier, as an icon with shadow, a label, a
 * severity fill and treated, buff and debuff overlays, plus a hover tooltip. ConfigureFromInjury
 * and ConfigureFromModifier each set every visual and the stored tooltip title and text, then
 * activate the game object; a null argument deactivates it instead. The stored tooltip strings are
 * read later by the mouse-enter handler, and mouse exit or disabling hides the tooltip. Modifier
 * icons come from a flag-to-sprite-name lookup over effectSprites, with order, stat and generic
 * buff or debuff icons as fallbacks.
 */
namespace ZafehouseDiaries.Unity.UserInterface
{
	using Assets.Scripts.WorldData.Agents;
	using Assets.Scripts.WorldData.Agents.Injuries;
	using Assets.Scripts.WorldData.Modifiers;
	using Dalrolin.Linq;
	using Dalrolin.Text;
	using Dalrolin.Unity;
	using Dalrolin.Unity.UserInterface;
	using System;
	using System.Collections.Generic;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;
	using ZafehouseDiaries.Unity.Entities;

	public class AgentEffectUserInterfaceObject : UserInterfaceObject, IUnityMouseEventHandler
	{
		[SerializeField]
		private Image effectIcon;

		[SerializeField]
		private Image effectIconShadow;

		[SerializeField]
		private Image effectSeverity;

		[SerializeField]
		private Image effectTreatedOverlay;

		[SerializeField]
		private Image effectBuffOverlay;

		[SerializeField]
		private Image effectDebuffOverlay;

		[SerializeField]
		private TextMeshProUGUI effectText;

		/// <summary>
		/// Searched by sprite name in every lookup below, so a sprite renamed in this list stops
		/// matching the string it is looked up by.
		/// </summary>
		[SerializeField]
		private List<Sprite> effectSprites;

		[SerializeField]
		private Sprite lacerations;

		[SerializeField]
		private Sprite contusions;

		[SerializeField]
		private Sprite concussion;

		[SerializeField]
		private Sprite brokenBones;

		[SerializeField]
		private Sprite infected;

		[SerializeField]
		private Sprite gunshot;

		[SerializeField]
		private Sprite genericBuff;

		/// <summary>
		/// Tint applied to genericBuff only when a good modifier has no sprite of its own;
		/// debuffColour plays the same role for genericDebuff.
		/// </summary>
		[SerializeField]
		private Color buffColour;

		[SerializeField]
		private Sprite genericDebuff;

		[SerializeField]
		private Color debuffColour;

		/// <summary>
		/// Set by both Configure methods and shown on mouse enter, so it keeps the previous
		/// effect's values until the cell is configured again.
		/// </summary>
		private string tooltipTitle;

		private string tooltipText;

		/// <summary>
		/// Becomes true only at the end of a successful Configure call and false in ClearEffect; a
		/// null Configure call hides the object but leaves this flag unchanged.
		/// </summary>
		public bool IsShowingEffect { get; private set; }
		[SerializeField]
		private Color severityNormalColour = Color.red;
		[SerializeField]
		private Color severityTreatedColour = Color.green;

		/// <summary>
		/// Resets only the flag; icon, text, tooltip and active state are left as they are.
		/// </summary>
		public void ClearEffect()
		{
			this.IsShowingEffect = false;
		}

		/// <summary>
		/// Runs the flag lookup for every Modifier.Flags value and discards the sprites, so the
		/// only effect is a warning logged for each flag the switch does not list.
		/// </summary>
		public void CheckModifiers()
		{
			foreach (Modifier.Flags flag in Enum.GetValues(typeof(Modifier.Flags)))
			{
				this.GetSpriteForModifier(flag);
			}
		}

		/// <summary>
		/// Several flags share one sprite, for example all four stat boosts and BRAVE map to
		/// "Stat_Vigour". Listed flags that break, and unlisted ones, reach the final return null,
		/// and ConfigureFromModifier then tries its fallbacks.
		/// </summary>
		private Sprite GetSpriteForModifier(Modifier.Flags flag)
		{
			switch (flag)
			{
				case Modifier.Flags.ADDICTION:
					return this.effectSprites.FirstOrDefault(x => x.name == "Item_Medicine", true);

				case Modifier.Flags.ADRENALIN:
				case Modifier.Flags.SUPER_VIGOR:
				case Modifier.Flags.CRIPPLED_VIGOR:
				case Modifier.Flags.BRAVE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Stat_Vigour", true);

				case Modifier.Flags.AMNESIA:
					return this.effectSprites.FirstOrDefault(x => x.name == "Stat_Wits", true);

				case Modifier.Flags.BARRICADE_KNOWLEDGE:
				case Modifier.Flags.MINOR_BARRICADE_KNOWLEDGE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Order_Barricade", true);

				case Modifier.Flags.BREACH_KNOWLEDGE:
				case Modifier.Flags.MINOR_BREACH_KNOWLEDGE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Order_Breach", true);

				case Modifier.Flags.CLEANING_KNOWLEDGE:
				case Modifier.Flags.MINOR_CLEANING_KNOWLEDGE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Order_Clean", true);

				case Modifier.Flags.COMBAT_READY:
					return this.effectSprites.FirstOrDefault(x => x.name == "Item_Ranged", true);

				case Modifier.Flags.COOKING_KNOWLEDGE:
				case Modifier.Flags.MINOR_COOKING_KNOWLEDGE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Order_Cook", true);

				case Modifier.Flags.SUPER_ACUITY:
				case Modifier.Flags.CRIPPLED_ACUITY:
				case Modifier.Flags.PERCEPTIVE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Stat_Acuity", true);

				case Modifier.Flags.SUPER_GRIT:
				case Modifier.Flags.CRIPPLED_GRIT:
					return this.effectSprites.FirstOrDefault(x => x.name == "Stat_Grit", true);

				case Modifier.Flags.SUPER_WITS:
				case Modifier.Flags.CRIPPLED_WITS:
					return this.effectSprites.FirstOrDefault(x => x.name == "Stat_Wits", true);

				case Modifier.Flags.DEFENSE_KNOWLEDGE:
				case Modifier.Flags.MINOR_DEFENSE_KNOWLEDGE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Item_Protection", true);

				case Modifier.Flags.LONER:
				case Modifier.Flags.DEMOTIVATED:
				case Modifier.Flags.ORDER_REDEMPTION:
				case Modifier.Flags.COMBAT_REDEMPTION:
				case Modifier.Flags.RUMOUR_MEMORY:
					return this.effectSprites.FirstOrDefault(x => x.name == "RelationshipStaticIcon", true);

				case Modifier.Flags.DISGUSTING:
					break;

				case Modifier.Flags.ENERGETIC:
					break;

				case Modifier.Flags.EXHAUSTED:
					break;

				case Modifier.Flags.FOCUSED:
					break;

				case Modifier.Flags.HANGOVER:
					break;

				case Modifier.Flags.HIGH_METABOLISM:
					break;

				case Modifier.Flags.IMMUNE:
					break;

				case Modifier.Flags.INVESTIGATION_KNOWLEDGE:
				case Modifier.Flags.MINOR_INVESTIGATION_KNOWLEDGE:
					break;

				case Modifier.Flags.MODIFY_KNOWLEDGE:
				case Modifier.Flags.MINOR_MODIFY_KNOWLEDGE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Order_Modify", true);

				case Modifier.Flags.PATROLLING_KNOWLEDGE:
				case Modifier.Flags.MINOR_PATROLLING_KNOWLEDGE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Order_Patrol", true);

				case Modifier.Flags.SEARCH_KNOWLEDGE:
				case Modifier.Flags.MINOR_SEARCH_KNOWLEDGE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Order_Search", true);

				case Modifier.Flags.SNIPING_KNOWLEDGE:
				case Modifier.Flags.MINOR_SNIPING_KNOWLEDGE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Order_Snipe", true);

				case Modifier.Flags.SPOTTING_KNOWLEDGE:
				case Modifier.Flags.MINOR_SPOTTING_KNOWLEDGE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Order_Spot", true);

				case Modifier.Flags.TRAPPING_KNOWLEDGE:
				case Modifier.Flags.MINOR_TRAPPING_KNOWLEDGE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Order_Trap", true);

				case Modifier.Flags.TREAT_KNOWLEDGE:
				case Modifier.Flags.MINOR_TREAT_KNOWLEDGE:
					return this.effectSprites.FirstOrDefault(x => x.name == "Order_Treat", true);

				case Modifier.Flags.WITHDRAWAL:
					break;

				case Modifier.Flags.INVIGORATED:
					break;

				case Modifier.Flags.STIMULATED:
					break;

				case Modifier.Flags.FEVER:
				case Modifier.Flags.INFECTED:
					return this.effectSprites.FirstOrDefault(x => x.name == "Effect_Infected", true);

				case Modifier.Flags.ANTIBIOTICS:
				case Modifier.Flags.PAINKILLERS:
					return this.effectSprites.FirstOrDefault(x => x.name == "Item_Medicine", true);

				case Modifier.Flags.MONOPHOBIA:
					break;

				case Modifier.Flags.NIGHT_TERROR:
					break;

				case Modifier.Flags.POISONED:
					return this.effectSprites.FirstOrDefault(x => x.name == "Effect_Poisoned", true);

				case Modifier.Flags.STARVING:
					return this.effectSprites.FirstOrDefault(x => x.name == "Item_Ingredients", true);

				case Modifier.Flags.ANXIETY:
					break;

				// Unlisted flags log a warning and fall through to the same null result as the
				// deliberately unmapped ones.
				default:
					Debugging.Log("[AGENT EFFECT UI] Unhandled modifier: " + flag, Debugging.MessageTypes.Warning);
					break;
			}
			return null;
		}

		private Sprite GetSpriteForModifier(Modifier mod)
		{
			return this.GetSpriteForModifier(mod.Flag);
		}

		public void ConfigureFromInjury(Injury injury)
		{
			if (injury == null)
			{
				GameObjects.Deactivate(this.gameObject);
				return;
			}

			Sprite spriteForInjury;
			// The shared builder is disposed by the using block. The label puts the name on the
			// first line and the lowercased body part on a second line, e.g. "Lacerations" on
			// "Left Arm" gives "Lacerations\n(left arm)".
			using (SharedStringBuilder ssb = SharedStringBuilder.GetSharedStringBuilder())
			{
				ssb.Append(injury.Name);
				if (injury.BodyPart != null)
				{
					ssb.AppendFormat("\n({0})", injury.BodyPart.Name.ToLower());
				}

				this.effectText.text = ssb.TrimEnd().ToString();
			}

			spriteForInjury = SurvivorManagerUserInterfaceObject.SpriteHelper.GetSpriteForInjury(injury, false);
			
			this.effectIcon.sprite = spriteForInjury;
			this.effectIcon.color = Color.white;
			this.effectIconShadow.sprite = spriteForInjury;
			// The treated overlay follows IsTreated. The buff and debuff overlays are always
			// hidden here because only modifiers use them.
			GameObjects.SetActiveChecked(this.effectTreatedOverlay.gameObject, injury.IsTreated);
			GameObjects.Deactivate(this.effectBuffOverlay.gameObject);
			GameObjects.Deactivate(this.effectDebuffOverlay.gameObject);
			this.effectSeverity.color = injury.IsTreated ? this.severityTreatedColour : this.severityNormalColour;
			// The severity maps to fill: MINOR 0, MODERATE 0.33, MAJOR 0.66, and CRITICAL or FATAL
			// 1. Any other flag leaves whatever fill this object had from its previous use.
			switch (injury.CurrentSeverity.Flag)
			{
				case Assets.Scripts.WorldData.Templates.Agents.Injuries.Severity.Flags.MINOR:
					this.effectSeverity.fillAmount = 0f;
					break;

				case Assets.Scripts.WorldData.Templates.Agents.Injuries.Severity.Flags.MODERATE:
					this.effectSeverity.fillAmount = 0.33f;
					break;

				case Assets.Scripts.WorldData.Templates.Agents.Injuries.Severity.Flags.MAJOR:
					this.effectSeverity.fillAmount = 0.66f;
					break;

				case Assets.Scripts.WorldData.Templates.Agents.Injuries.Severity.Flags.CRITICAL:
				case Assets.Scripts.WorldData.Templates.Agents.Injuries.Severity.Flags.FATAL:
					this.effectSeverity.fillAmount = 1f;
					break;
			}

			this.IsShowingEffect = true;
			this.tooltipTitle = injury.Name;
			try
			{
				// The treated check comes first, so the template's tooltip is read only for
				// untreated injuries.
				this.tooltipText = injury.IsTreated ? "This injury has been treated." : injury.Template.GetUntreatedTooltip.Trim();
			}
			catch
			{
				// If reading the template tooltip throws, the error is logged and a fixed sentence
				// chosen by IsTreated is used instead.
				Debugging.LogAlways($"[STATUS EFFECT] Couldn't get injury tooltip for injury " + this.tooltipTitle + ". Using defaults.", Debugging.MessageTypes.Error);
				this.tooltipText = injury.IsTreated ? "This injury has been treated." : "This injury has not been treated.";
			}

			// Activation comes last so the cell is only shown after every field has been set.
			GameObjects.Activate(this.gameObject);
		}

		public void ConfigureFromModifier(Modifier mod, AgentWorldData agent)
		{
			if (mod == null)
			{
				GameObjects.Deactivate(this.gameObject);
				return;
			}

			// Collapses the five categories into three: GOOD and VERY_GOOD become GOOD, BAD and
			// VERY_BAD become BAD, and anything else becomes NEUTRAL. This value later picks the
			// buff or debuff overlay.
			Modifier.Categories cat = mod.Category == Modifier.Categories.GOOD || (mod.Category == Modifier.Categories.VERY_GOOD) ? Modifier.Categories.GOOD :
				(mod.Category == Modifier.Categories.BAD || (mod.Category == Modifier.Categories.VERY_BAD) ? Modifier.Categories.BAD : Modifier.Categories.NEUTRAL);
			Sprite s = this.GetSpriteForModifier(mod);
			if (s != null)
			{
				this.effectIcon.sprite = s;
				this.effectIcon.color = Color.white;
				this.effectIconShadow.sprite = s;
			}
			else
			{
				// Without a mapped sprite, the modifier is checked first as an order modifier and
				// then as a stat modifier; primary is filled by whichever check succeeds.
				bool primary = false;
				bool provide = false;
				if (mod.TryGetOrderModifier(out Assets.Scripts.WorldData.Orders.OrderTemplate.Flags orderFlag, out primary))
				{
					s = OrdersGridUserInterfaceObject.GetSpriteForOrder(orderFlag);
					// For order modifiers, the fallback is used only if the order grid supplies a
					// sprite; otherwise the generic icons below are used.
					provide = s != null;
				}
				else if (mod.TryGetVAWGModifier(out Assets.Scripts.WorldData.Templates.Agents.Vawg.Flags vawgFlags, out primary))
				{
					switch (vawgFlags)
					{
						case Assets.Scripts.WorldData.Templates.Agents.Vawg.Flags.VIGOR:
							s = this.effectSprites.FirstOrDefault(x => x.name == "Stat_Vigour", true);
							break;

						case Assets.Scripts.WorldData.Templates.Agents.Vawg.Flags.ACUITY:
							s = this.effectSprites.FirstOrDefault(x => x.name == "Stat_Acuity", true);
							break;

						case Assets.Scripts.WorldData.Templates.Agents.Vawg.Flags.WITS:
							s = this.effectSprites.FirstOrDefault(x => x.name == "Stat_Wits", true);
							break;

						case Assets.Scripts.WorldData.Templates.Agents.Vawg.Flags.GRIT:
							s = this.effectSprites.FirstOrDefault(x => x.name == "Stat_Grit", true);
							break;
					}

					// Set for any stat modifier, whether or not one of the four stat cases
					// matched.
					provide = true;
				}

				if (provide)
				{
					this.effectIcon.sprite = s;
					this.effectIcon.color = Color.white;
					this.effectIconShadow.sprite = s;
					// When a fallback sprite is used, primary replaces the category: true shows
					// the buff overlay and false shows the debuff overlay.
					cat = primary ? Modifier.Categories.GOOD : Modifier.Categories.BAD;
				}
				else
				{
					// No specific sprite was found, so a tinted generic icon is chosen from the
					// collapsed category. NEUTRAL modifiers log a warning and use the untinted
					// "Stat_All" sprite.
					switch (cat)
					{
						case Modifier.Categories.GOOD:
						case Modifier.Categories.VERY_GOOD:
							this.effectIcon.sprite = this.genericBuff;
							this.effectIcon.color = this.buffColour;
							this.effectIconShadow.sprite = this.genericBuff;
							break;

						case Modifier.Categories.BAD:
						case Modifier.Categories.VERY_BAD:
							this.effectIcon.sprite = this.genericDebuff;
							this.effectIcon.color = this.debuffColour;
							this.effectIconShadow.sprite = this.genericDebuff;
							break;

						default:
							Debugging.Log("[AGENT EFFECT UI] Modifier doesn't have sprite and is neither a buff or debuff. Using neutral sprite.", Debugging.MessageTypes.Warning);
							s = this.effectSprites.FirstOrDefault(x => x.name == "Stat_All", true);
							this.effectIcon.sprite = s;
							this.effectIcon.color = Color.white;
							this.effectIconShadow.sprite = s;
							break;
					}
				}
			}

			// GOOD shows the buff overlay, BAD shows the debuff overlay, and NEUTRAL shows
			// neither.
			GameObjects.SetActiveChecked(this.effectBuffOverlay.gameObject, cat == Modifier.Categories.GOOD);
			GameObjects.SetActiveChecked(this.effectDebuffOverlay.gameObject, cat == Modifier.Categories.BAD);
			this.effectText.text = mod.Name;
			// Severity fill and the treated overlay apply only to injuries, so they are cleared
			// here in case this object last showed one.
			this.effectSeverity.fillAmount = 0f;
			GameObjects.Deactivate(this.effectTreatedOverlay.gameObject);
			this.IsShowingEffect = true;
			this.tooltipTitle = mod.Name;
			try
			{
				// The tooltip depends on the agent; any exception is logged and replaced by a
				// generic sentence.
				this.tooltipText = mod.GetToolTip(agent);
			}
			catch(Exception e)
			{
				Debugging.Log(e, Debugging.MessageTypes.Error);
				this.tooltipText = "A modifier.";
			}

			// A non-empty tooltip is trimmed, its single line breaks are passed through
			// SingleToDoubleLineBreaks, and a period is added if missing, so "Feels sick" becomes
			// "Feels sick.". A null or empty tooltip is left unchanged.
			if (!string.IsNullOrEmpty(this.tooltipText))
			{
				this.tooltipText = this.tooltipText.Trim().SingleToDoubleLineBreaks();
				if (!this.tooltipText.EndsWith("."))
				{
					this.tooltipText += ".";
				}
			}
			GameObjects.Activate(this.gameObject);
		}

		protected override void OnUserInterfaceObjectMouseEnter()
		{
			base.OnUserInterfaceObjectMouseEnter();
			// Shows whatever the last Configure call stored.
			GenericTooltip.Show(this.tooltipTitle, this.tooltipText);
		}

		protected override void OnUserInterfaceObjectMouseExit()
		{
			base.OnUserInterfaceObjectMouseExit();
			GenericTooltip.Hide(false);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Hides the tooltip when the object is disabled, for example when a null Configure
			// call deactivates it while it is under the cursor.
			GenericTooltip.Hide(true);
		}
	}
}
