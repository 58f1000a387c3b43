/*
 * Shows the detail panel for the active order type while OrderDetailWorldGameState is active. On
 * start it collects the child order settings and subscribes to game-state, page and location
 * events. Activation shows the page objects, picks the settings whose order type is active and
 * fades the panels in. Deactivation fades them out and hides the page objects when the fade
 * completes. The detail canvas or the "unavailable" canvas is shown, depending on whether the
 * selected location has agents and offers the active order type.
 */
using Assets.Scripts.WorldData.Orders;
using DG.Tweening;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using System.Collections.Generic;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using UnityEngine.UI;
using Dalrolin.Linq;
using ZafehouseDiaries.GameStates;
using Assets.Scripts.WorldData.Places;

namespace ZafehouseDiaries.Unity.Entities
{
    public class OrderDetailsUserInterfaceObject : Dalrolin.Unity.UserInterface.UserInterfaceObject
    {
        [SerializeField]
        List<GameObject> pageObjects;

        [SerializeField]
        CanvasGroup orderDetailCanvasGroup;

        [SerializeField]
        CanvasGroup orderUnavailableCanvasGroup;

        List<IOrderSettings> orderSettings; //links order scripts to orders, also our business logic object for order sets

        /// <summary>
        /// Current fade sequence; it is cleared through TweenUtilities.NullTween before a new one
        /// is built and set to null when a sequence completes.
        /// </summary>
        Sequence canvasTween;

        protected override void OnUserInterfaceObjectStart()
        {
            // Passing true includes inactive children, so settings hidden by earlier Hide calls
            // are still found; alternate settings are left out of the show/hide switching.
            orderSettings = GetComponentsInChildren<UserInterfaceObject>(true).OfType<IOrderSettings>().Where(x => x is IAlternateOrderSettings == false).ToList();

            orderUnavailableCanvasGroup.gameObject.Deactivate();
            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;
            OrderPagesUserInterfaceObject.OnPrePageAnimation.AddListener(OnPrePageAnimation);
            OrderPagesUserInterfaceObject.OnPostPageAnimation.AddListener(OnPostPageAnimation);

            LocationWorldControl.OnLocationSelected.AddListener(OnLocationSelected);
        }

        void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            if(gameState is OrderDetailWorldGameState)
            {
                // Join runs both fades at once over 0.25s; page objects are hidden only when the
                // fade completes.
                TweenUtilities.NullTween(ref canvasTween);
                canvasTween = DG.Tweening.DOTween.Sequence();
                canvasTween.Join(orderDetailCanvasGroup.DOFade(0f, 0.25f));
                canvasTween.Join(orderUnavailableCanvasGroup.DOFade(0f, 0.25f));
                canvasTween.OnComplete(() => { canvasTween = null; SetObjectVisibility(false); });
            }
        }

        void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            if (gameState is OrderDetailWorldGameState)
            {
                // Alphas start at 0 before the objects are shown; Append fades the detail canvas
                // and then the unavailable canvas, 0.5s in all.
                orderDetailCanvasGroup.alpha = 0f;
                orderUnavailableCanvasGroup.alpha = 0f;
                SetObjectVisibility(true);
                UpdateOrderDetails();
                TweenUtilities.NullTween(ref canvasTween);
                canvasTween = DG.Tweening.DOTween.Sequence();
                canvasTween.Append(orderDetailCanvasGroup.DOFade(1f, 0.25f));
                canvasTween.Append(orderUnavailableCanvasGroup.DOFade(1f, 0.25f));
                canvasTween.OnComplete(() => { canvasTween = null; });
            }
        }

        void UpdateOrderDetails()
        {
            // Hides every settings object, then shows the first one whose OrderType is active; if
            // none matches, all stay hidden.
            foreach(var settings in orderSettings)
            {
                settings.Hide();
            }

            var correctSettings = orderSettings.FirstOrDefault(x => OrdersGridUserInterfaceObject.IsOrderTypeActive(x.OrderType));
            if(correctSettings != null)
                correctSettings.Show();

            // With no selected location, the two canvases keep the active states set by the
            // previous call.
            if(MapWorldControl.IsLocationSelected)
            {
                var currentLocation = MapWorldControl.SelectedLocation.Entity.WorldData;

                // Unavailable when no agents are here, or when no available order has exactly the
                // active detail type; GetType equality means subclasses do not match.
                if(currentLocation.Agents.AgentsHere.Count == 0 || currentLocation.Orders.Available.Any(x => x.GetType() == OrdersGridUserInterfaceObject.ActiveDetailOrderType) == false) //this second check is a bit inefficient but we don't have a dictionary of the current location's type to orders.
                {
                    orderDetailCanvasGroup.gameObject.Deactivate();
                    orderUnavailableCanvasGroup.gameObject.Activate();
                }
                else
                {
                    orderDetailCanvasGroup.gameObject.Activate();
                    orderUnavailableCanvasGroup.gameObject.Deactivate();
                }
            }
        }

        void OnLocationSelected(LocationWorldControl location)
        {
            if(GameStateManager.IsGameStateActive<OrderDetailWorldGameState>())
                UpdateOrderDetails();
        }

        void SetObjectVisibility(bool visible)
        {
            foreach (var o in pageObjects)
            {
                // Null entries in the inspector list are skipped.
                if (o == null)
                    continue;
                if (visible)
                    o.Activate();
                else
                    o.Deactivate();
            }
        }

        void OnPrePageAnimation(OrderPagesUserInterfaceObject.PageLayers newLayer, OrderPagesUserInterfaceObject.PageLayers oldLayer)
        {
            // Moving to the item page hides the page objects at once; only the detail state's
            // activation handler shows them again.
            if (newLayer == OrderPagesUserInterfaceObject.PageLayers.ItemPage)
            {
                SetObjectVisibility(false);
            }
        }

        void OnPostPageAnimation(OrderPagesUserInterfaceObject.PageLayers newLayer, OrderPagesUserInterfaceObject.PageLayers oldLayer)
        {

        }
    }
}
