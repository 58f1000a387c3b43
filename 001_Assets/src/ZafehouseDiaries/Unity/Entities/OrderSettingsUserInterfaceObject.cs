/*
 * Base for a settings panel tied to one order type. It finds the order of that type at the
 * selected map location, lists the subclass's option names in text objects, bolds the current
 * option and writes a description of the order. Show activates the panel, attaches mouse handlers
 * once, then runs Configure, UpdateOptions and UpdateDescription, and shows any same-type panels
 * found among its children. Clicking an option text passes its name to SetOrderOption. Survivor
 * add and remove events refresh the panel when the event's order is of this type. Subclasses
 * supply the option list, the current option and how a choice is written back to the order.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using JetBrains.Annotations;
using Dalrolin.Collections.Generic;
using TMPro;
using Dalrolin.Linq;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Assets.Scripts.WorldData.Orders;
using Dalrolin.Unity.UserInterface;
using Dalrolin.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.WorldData;

namespace ZafehouseDiaries.Unity.Entities
{
    public abstract class OrderSettingsUserInterfaceObject<TOrder> : UserInterfaceObject, IOrderSettings
        where TOrder : Order
    {
        #region Public Properties
        [UsedImplicitly]
        public Type OrderType => typeof(TOrder);

        /// <summary>
        /// True only when GetOrderOptions returns a non-null list with at least one entry. The
        /// subclass is called on every read, so with no location selected the result depends on
        /// whatever the subclass falls back to.
        /// </summary>
        protected bool HasOptions => GetOrderOptions() switch
        {
            null => false,
            { Count: 0 } => false,
            _ => true
        };

        /// <summary>
        /// The first order of type TOrder in the selected location's order list. It is null when no
        /// location is selected or when none of that location's orders is a TOrder. It is evaluated
        /// on every access, so it follows the current map selection.
        /// </summary>
        protected TOrder ActiveLocationOrder => MapWorldControl.IsLocationSelected switch
        {
            true => MapWorldControl.SelectedLocation.Entity.WorldData.Orders.AllOrders.FirstOfTypeOrDefault<TOrder>(),
            false => null
        };
        #endregion

        #region Private Fields
        [SerializeField]
        private TextMeshProUGUI description;
        [SerializeField]
        private List<TextMeshProUGUI> textMeshOptions;
        [SerializeField]
        private List<CanvasGroup> alphaObjects;

        private bool initialised;
        /// <summary>
        /// Maps each visible option text to the option name it shows. UpdateOptions fills it, and
        /// the mouse handlers use it to turn a clicked or left text back into its option name.
        /// </summary>
        private readonly Dictionary<TextMeshProUGUI, string> textMeshToOption = new Dictionary<TextMeshProUGUI, string>();
        #endregion

        #region Unity Methods
        /// <summary>
        /// Both the add and the remove event go to OnOrdersChanged, so every survivor assignment
        /// change reaches this panel and is filtered there by order type.
        /// </summary>
        protected override void OnUserInterfaceObjectStart()
        {
            SurvivorManagerGameEntity.OnAgentAddedToOrder.AddListener(OnOrdersChanged);
            SurvivorManagerGameEntity.OnAgentRemovedFromOrder.AddListener(OnOrdersChanged);
        }
        #endregion

        protected virtual void OnOrdersChanged(AgentWorldData agent, Order order)
        {
            // Events for orders of other types are ignored, so each panel reacts only to its own
            // TOrder.
            if (!(order is TOrder eventOrder))
            {
                return;
            }

            UpdateOptions(eventOrder);
            UpdateDescription(eventOrder);

            // Event has also been called for alternate order ui, so force it to update it
            using (var alternateSettings = PooledList<OrderSettingsUserInterfaceObject<TOrder>>.GetFreeCollection())
            {
                // Unity's GetComponentsInChildren includes the component on this GameObject
                // itself, and with true it also includes inactive children, so this panel is
                // filtered out below.
                GetComponentsInChildren(true, alternateSettings);
                foreach (var alternateSetting in alternateSettings.Where(x => x != this).Consume())
                {
                    // Only the options are refreshed on the other panels, not their descriptions.
                    alternateSetting.UpdateOptions(eventOrder);
                }
            }
        }

        protected void UpdateDescription(TOrder order)
        {
            // With nobody assigned, the text depends on whether the order has options: a panel
            // with choices tells the player to assign someone first.
            if (order.Assigned.Count == 0)
            {
                description.text = HasOptions switch
                {
                    true => "To configure this order, you must assign at least one survivor to it.",
                    false => "No one is currently assigned to this order."
                };
            }
            else
            {
                string summary = order.GetOptionSummary();
                if (string.IsNullOrEmpty(summary))
                {
                    description.text = "<color=#ff0000>[ERROR] ORDER HAS NO SUMMARY!</color>";
                }
                else 
                {
                    description.text = summary.SingleToDoubleLineBreaks();
                }
            }
        }

        /// <summary>
        /// Shows one text per option in list order and hides the rest; for example, three texts and
        /// two options leave the third text hidden. The option equal to GetCurrentOrderOption,
        /// compared case-insensitively, is bold. The texts and alphaObjects are drawn at half alpha
        /// while nobody is assigned.
        /// </summary>
        private void UpdateOptions(TOrder order)
        {
            // Rebuild the text colour dictionary
            textMeshToOption.Clear();

            // With no options every text is hidden and the map stays empty, so clicks find nothing
            // to set, and order is never read.
            if (!HasOptions)
            {
                foreach (var textMesh in textMeshOptions)
                {
                    textMesh.gameObject.Deactivate();
                }
                return;
            }

            var allOptions = GetOrderOptions();
            // In each subclass shown, GetCurrentOrderOption can write a default option back into
            // the order when its stored value has no name, so building the list may change the
            // order.
            var activeOption = GetCurrentOrderOption();
            for (int i = 0; i < textMeshOptions.Count; i++)
            {
                var textMesh = textMeshOptions[i];
                if (i >= allOptions.Count)
                {
                    textMesh.gameObject.Deactivate();
                    continue;
                }

                textMesh.gameObject.Activate();
                var option = allOptions[i];
                textMesh.text = option;
                textMesh.fontStyle = string.Equals(activeOption, option, StringComparison.OrdinalIgnoreCase) switch
                {
                    true => FontStyles.Bold,
                    false => FontStyles.Normal
                };
                
                textMesh.color = textMesh.color.WithAlpha(order.Assigned.Count switch
                {
                    0 => 0.5f,
                    _ => 1f
                });

                textMeshToOption.Add(textMesh, option);
            }

            foreach (var alphaObject in alphaObjects)
            {
                alphaObject.alpha = order.Assigned.Count switch
                {
                    0 => 0.5f,
                    _ => 1f
                };
            }
        }

        #region UserInterfaceObject Methods
        /// <summary>
        /// The order is read once and the same instance goes to Configure, UpdateOptions and
        /// UpdateDescription. Show is then repeated on same-type panels among the children. Each of
        /// those searches only its own children, so the recursion ends at the bottom of the
        /// hierarchy.
        /// </summary>
        public void Show()
        {
            gameObject.Activate();

            // Update player data
            var activeOrder = ActiveLocationOrder;

            Initialise();
            Configure(activeOrder);
            UpdateOptions(activeOrder);
            UpdateDescription(activeOrder);

            // Event has also been called for alternate order ui, so force it to update it
            using (var alternateSettings = PooledList<OrderSettingsUserInterfaceObject<TOrder>>.GetFreeCollection())
            {
                GetComponentsInChildren(true, alternateSettings);
                foreach (var alternateSetting in alternateSettings.Where(x => x != this).Consume())
                {
                    alternateSetting.Show();
                }
            }
        }

        public void Hide()
        {
            gameObject.Deactivate();
        }

        protected abstract void Configure(TOrder activeOrder);

        protected abstract List<string> GetOrderOptions();

        protected abstract void SetOrderOption(string option);

        protected abstract string GetCurrentOrderOption();

        /// <summary>
        /// Runs once per panel. A text that already carries a UnityUIMouseInputHandler is skipped,
        /// so it gets no listeners from this method.
        /// </summary>
        private void Initialise()
        {
            if (initialised)
            {
                return;
            }

            // Create click callbacks for each option
            foreach (var textMesh in textMeshOptions)
            {
                if (textMesh.GetComponent<UnityUIMouseInputHandler>() == null)
                {
                    var mouseHandler = textMesh.gameObject.AddComponent<UnityUIMouseInputHandler>();
                    mouseHandler.OnMouseButtonDown.AddListener(OnOptionMouseDown);
                    mouseHandler.OnMouseEnter.AddListener(OnOptionMouseEnter);
                    mouseHandler.OnMouseLeave.AddListener(OnOptionMouseLeave);
                }
            }
            initialised = true;
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Ignores anything but a left click and does nothing while nobody is assigned. The clicked
        /// text is mapped back to its option name and applied through SetOrderOption. Only that
        /// text is then bolded, a click sound plays and the description is rewritten; the option
        /// list itself is not rebuilt.
        /// </summary>
        private void OnOptionMouseDown(PointerEventData eventData)
        {
            // Only if left clicked...
            if (!eventData.WasLeftClicked())
            {
                return;
            }

            // Must have assigned...
            var activeOrder = ActiveLocationOrder;
            if (activeOrder.Assigned.Count == 0)
            {
                return;
            }

            var targetTextMesh = eventData.GetTargetComponent<TextMeshProUGUI>();
            if (targetTextMesh == null)
            {
                return;
            }

            // Swap the font style to bold, and adjust the player data
            if (!textMeshToOption.TryGetValue(targetTextMesh, out var option))
            {
                // Reached for texts that the last UpdateOptions did not add to the map, such as
                // hidden ones.
                return;
            }
            
            SetOrderOption(option);

            foreach (var textMesh in textMeshOptions)
            {
                textMesh.fontStyle = (textMesh == targetTextMesh) switch
                {
                    true => FontStyles.Bold,
                    false => FontStyles.Normal
                };
            }

            // Sound
            UserInterfaceManager.PlayInterfaceClick();

            UpdateDescription(activeOrder);
        }

        /// <summary>
        /// Hover bolds the text only while someone is assigned, the same rule as for clicks, so a
        /// panel that cannot be used gives no hover feedback.
        /// </summary>
        private void OnOptionMouseEnter(PointerEventData eventData)
        {
            var targetTextMesh = eventData.GetTargetComponent<TextMeshProUGUI>();
            if (targetTextMesh == null)
            {
                return;
            }

            // Must have assigned...
            var activeOrder = ActiveLocationOrder;
            if (activeOrder.Assigned.Count == 0)
            {
                return;
            }

            targetTextMesh.fontStyle = FontStyles.Bold;
        }

        /// <summary>
        /// On leave, the text returns to bold only if it still shows the current option. A text
        /// that is not in the map is set to normal.
        /// </summary>
        private void OnOptionMouseLeave(PointerEventData eventData)
        {
            var targetTextMesh = eventData.GetTargetComponent<TextMeshProUGUI>();
            if (targetTextMesh == null)
            {
                return;
            }

            if (!textMeshToOption.TryGetValue(targetTextMesh, out var option))
            {
                targetTextMesh.fontStyle = FontStyles.Normal;
                return;
            }
                
            targetTextMesh.fontStyle = string.Equals(GetCurrentOrderOption(), option, StringComparison.OrdinalIgnoreCase) switch
            {
                true => FontStyles.Bold,
                false => FontStyles.Normal
            };
        }
        #endregion

        /// <summary>
        /// Builds a map from display name to enum value: underscores become spaces and only the
        /// first letter stays upper case, so LOW_PRIORITY becomes "Low priority". Keys are compared
        /// ordinally, so lookups are case-sensitive, and two values that format to the same name
        /// would make Add throw.
        /// </summary>
        protected static Dictionary<string, TEnum> GenerateOrderSettingDictionary<TEnum> () where TEnum : struct, Enum, IConvertible, IComparable, IFormattable
        {
            var options = new Dictionary<string, TEnum>(StringComparer.Ordinal);

            // Nicely format the enum name
            foreach (TEnum value in EnumExtensions.GetEnumValues<TEnum>())
            {
                string name = value.ToString().Replace("_", " ");
                name = name.Substring(0, 1).ToUpper() + name.Substring(1).ToLower();
                options.Add(name, value);
            }
            return options;
        }
    }
}
