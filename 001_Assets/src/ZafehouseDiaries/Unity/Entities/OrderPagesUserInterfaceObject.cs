/*
 * Animates two stacks of page transforms between a flat and a raised rotation to move between
 * three page layers: order, item and order detail. SetPageLayer, called through the single
 * controller instance, picks which stacks to raise or lower for the current and target layer and
 * fires a pre-animation event. DoPageRaise and DoPageLower share one tween routine per stack; when
 * a tween completes it fires the post-animation event once and makes the target layer active.
 * While either stack's tween is running, IsPageAnimating is true and the transition manager treats
 * the change as still running.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using UnityEngine.Events;

namespace ZafehouseDiaries.Unity.Entities
{
    public class OrderPagesUserInterfaceObject : UserInterfaceObject
    {
        /// <summary>
        /// For both events the target layer comes first and the previous layer second.
        /// </summary>
        [Serializable]
        public class PageAnimationEvent : UnityEvent<PageLayers, PageLayers> { }

        public static PageAnimationEvent OnPrePageAnimation = new PageAnimationEvent();
        public static PageAnimationEvent OnPostPageAnimation = new PageAnimationEvent();

        public enum PageLayers
        {
            OrderPage,
            ItemPage,
            OrderDetailPage
        }

        /// <summary>
        /// True while either tween field is non-null; the tweens null these fields themselves on
        /// completion.
        /// </summary>
        public static bool IsPageAnimating
        {
            get 
            {
                var orderPagesManager = UserInterfaceManager.Controller<OrderPagesUserInterfaceObject>.Instance;
                return (orderPagesManager.pageTween != null || orderPagesManager.itemPageTween != null);
            }
        }

        [SerializeField]
        List<Transform> pageTransforms;
        [SerializeField]
        List<Transform> itemPageTransforms;

        [SerializeField]
        Vector3 flatRotation;
        [SerializeField]
        Vector3 raisedRotation;

        /// <summary>
        /// Working values driven by each stack's tween and copied to every transform in that stack
        /// on update.
        /// </summary>
        Vector3 currentPageRotation;
        Vector3 currentItemPageRotation;

        /// <summary>
        /// Raised flags are set when a raise starts and cleared when a lower starts, not on
        /// completion.
        /// </summary>
        bool isPageRaised;
        Tween pageTween;

        bool isItemPageRaised;
        Tween itemPageTween;

        PageLayers activePageLayer;
        /// <summary>
        /// Target layer of an ongoing change; activePageLayer only takes this value when a tween
        /// completes, so it lags during animation.
        /// </summary>
        PageLayers settingPageLayer;

        /// <summary>
        /// Makes the post-animation event fire once per change even when two stacks animate
        /// together; the first tween to complete consumes it.
        /// </summary>
        bool firePageAnimationFinishEvent;

        public static void SetPageLayer(PageLayers newPageLayer)
        {
            var orderPagesManager = UserInterfaceManager.Controller<OrderPagesUserInterfaceObject>.Instance;
            
            // Requesting the layer already active does nothing and fires no events.
            if (orderPagesManager.activePageLayer == newPageLayer)
            {
                return;
            }
            else
            {
                orderPagesManager.settingPageLayer = newPageLayer;
                orderPagesManager.firePageAnimationFinishEvent = true;
            }

            OnPrePageAnimation.Invoke(newPageLayer, orderPagesManager.activePageLayer);

            // Layer order is Order, Item, Detail: moving up raises the page stack and then the
            // item stack, moving down lowers them. For example Order to Detail raises both stacks,
            // and Detail to Order lowers both, each over the same 0.25 second duration.
            switch(orderPagesManager.activePageLayer)
            { 
                //******************** Order Page ********************
                case PageLayers.OrderPage:
                    
                    if (newPageLayer == PageLayers.ItemPage)
                    {
                        orderPagesManager.RaisePage();
                        return;
                    }
                    else if (newPageLayer == PageLayers.OrderDetailPage)
                    {
                        orderPagesManager.RaisePage();
                        orderPagesManager.RaiseItemPage();
                        return;
                    }
                    break;

                //******************** Detail Page ********************
                case PageLayers.OrderDetailPage:
                    
                    // From Detail to Item only the item stack is lowered; the page stack stays
                    // raised.
                    if (newPageLayer == PageLayers.ItemPage)
                    {
                        orderPagesManager.LowerItemPage();
                        return;
                    }
                    else if (newPageLayer == PageLayers.OrderPage)
                    {
                        orderPagesManager.LowerItemPage();
                        orderPagesManager.LowerPage();
                        return;
                    }
                    break;

                //******************** Item Page ********************
                case PageLayers.ItemPage:
                    
                    if (newPageLayer == PageLayers.OrderDetailPage)
                    {
                        orderPagesManager.RaiseItemPage();
                        return;
                    }
                    else if (newPageLayer == PageLayers.OrderPage)
                    {
                        orderPagesManager.LowerPage();
                        return;
                    }
                    break;
            }
        }

        /// <summary>
        /// The refs assign the caller's tween and flag fields directly, but ref parameters cannot
        /// be captured in lambdas, so the completion callback clears the tween through tweenNuller
        /// and later reads go through tweenGetter.
        /// </summary>
        private void DoPageRaise(
            ref Tween tween,
            Func<Tween> tweenGetter,
            Action tweenNuller,
            List<Transform> pageTransformList,
            ref bool checkBool,
            Func<Vector3> rotationGetter,
            Action<Vector3> rotationSetter,
            Action beforeRotate,
            Action onComplete
            )
        {
            // A stack with a running tween, or one already raised, is left alone, so repeat calls
            // are ignored.
            if (tweenGetter() != null)
            {
                return;
            }

            if (checkBool)
            {
                return;
            }

            checkBool = true;

            beforeRotate();

            // Starts from an exact flat pose so the 0.25 second tween always covers the full
            // range.
            rotationSetter(flatRotation);

            tween = DOTween.To(
                () => rotationGetter(),
                x => rotationSetter(x),
                raisedRotation,
                .25f)
                .OnUpdate(() =>
                {
                    foreach (var pageTransform in pageTransformList)
                    {
                        pageTransform.localEulerAngles = rotationGetter();
                    }
                })
                .SetEase(Ease.InOutQuad)
                .OnComplete(() =>
                {
                    tweenNuller();
                    onComplete();

                    // The post event receives the target layer then the old layer, before
                    // activePageLayer is updated.
                    if (firePageAnimationFinishEvent)
                    {
                        firePageAnimationFinishEvent = false;
                        OnPostPageAnimation.Invoke(settingPageLayer, activePageLayer);
                        activePageLayer = settingPageLayer;
                    }
                });

            // The transition counts as running until both stacks' tweens have completed.
            TransitionManager.AddRunningTransition(() => !IsPageAnimating);
        }

        private void DoPageLower(
            ref Tween tween,
            Func<Tween> tweenGetter,
            Action tweenNuller,
            List<Transform> pageTransformList,
            ref bool checkBool,
            Func<Vector3> rotationGetter,
            Action<Vector3> rotationSetter,
            Action beforeRotate,
            Action onComplete
            )
        {
            if (tweenGetter() != null)
            {
                return;
            }

            // Lowering only proceeds for a raised stack; the flag is cleared before the tween
            // starts.
            if (!checkBool)
            {
                return;
            }

            checkBool = false;

            // Snaps to raised before tweening back to flat, mirroring the raise.
            rotationSetter(raisedRotation);

            tween = DOTween.To(
                () => rotationGetter(),
                x => rotationSetter(x),
                flatRotation,
                .25f)
                .OnUpdate(() =>
                {
                    foreach (var pageTransform in pageTransformList)
                    {
                        pageTransform.localEulerAngles = rotationGetter();
                    }
                })
                .SetEase(Ease.InOutQuad)
                .OnComplete(() =>
                {
                    tweenNuller();
                    onComplete();

                    if (firePageAnimationFinishEvent)
                    {
                        firePageAnimationFinishEvent = false;
                        OnPostPageAnimation.Invoke(settingPageLayer, activePageLayer);
                        activePageLayer = settingPageLayer;
                    }
                });

            TransitionManager.AddRunningTransition(() => !IsPageAnimating);
        }

        private void RaiseItemPage()
        {
            // Each stack helper passes no-op before and completion hooks and wires in its own
            // tween field, transform list, flag and rotation.
            DoPageRaise(
                ref itemPageTween,
                () => itemPageTween,
                () => itemPageTween = null,
                itemPageTransforms,
                ref isItemPageRaised,
                () => currentItemPageRotation,
                x => currentItemPageRotation = x,
                () => { },
                () => { });
        }

        private void RaisePage()
        {
            DoPageRaise(
                ref pageTween,
                () => pageTween,
                () => pageTween = null,
                pageTransforms,
                ref isPageRaised,
                () => currentPageRotation,
                x => currentPageRotation = x,
                () => { },
                () => { });
        }

        private void LowerItemPage()
        {
            DoPageLower(
                ref itemPageTween,
                () => itemPageTween,
                () => itemPageTween = null,
                itemPageTransforms,
                ref isItemPageRaised,
                () => currentItemPageRotation,
                x => currentItemPageRotation = x,
                () => { },
                () => { });
        }

        private void LowerPage()
        {
            DoPageLower(
                ref pageTween,
                () => pageTween,
                () => pageTween = null,
                pageTransforms,
                ref isPageRaised,
                () => currentPageRotation,
                x => currentPageRotation = x,
                () => { },
                () => { });
        }
    }
}
