/*
 * Animates a single bone between a folded and an unfolded rotation when the object is
 * left-clicked. A click starts a DOTween tween on a Vector3 field, each update copies that field
 * into the bone's local Euler angles, and completion clears the tween and flips the unfolded flag;
 * clicks while a tween is running are ignored.
 */
using DG.Tweening;
using DG.Tweening.Core;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using UnityEngine.Events;

namespace ZafehouseDiaries.Unity.Entities
{
    public class FoldablePaperWorldControl : WorldControl
    {
        [SerializeField]
        float foldDuration = 0.5f;

        [SerializeField]
        Transform foldBone;

        [SerializeField]
        Vector3 unfoldedRotation;

        [SerializeField]
        Vector3 foldedRotation;

        /// <summary>
        /// Working value the tween drives; the bone reads it on each update.
        /// </summary>
        Vector3 currentRotation;

        /// <summary>
        /// Flips only when a tween completes, so it reflects the last finished animation.
        /// </summary>
        [SerializeField]
        bool unfolded;

        Tween foldingTween;

        protected override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
        {
            if (!inputState.LeftMouseButton)
            {
                return;
            }

            if (foldingTween != null)
            {
                return;
            }

            if (unfolded)
            {
                // Resetting to the start pose first makes each animation begin from the exact end
                // rotation, even if the bone was posed elsewhere.
                currentRotation = unfoldedRotation;
                foldingTween = DOTween.To(
                    () => currentRotation,
                    x => currentRotation = x,
                    foldedRotation,
                    foldDuration)
                    .OnUpdate(() =>
                    {
                        foldBone.localEulerAngles = currentRotation;
                    })
                    .SetEase(Ease.InOutQuad)
                    .OnComplete(() =>
                    {
                        foldingTween = null;
                        unfolded = false;
                    });
            }
            else
            {
                currentRotation = foldedRotation;
                foldingTween = DOTween.To(
                    () => currentRotation,
                    x => currentRotation = x,
                    unfoldedRotation,
                    foldDuration)
                    .OnUpdate(() =>
                    {
                        foldBone.localEulerAngles = currentRotation;
                    })
                    .SetEase(Ease.InOutQuad)
                    .OnComplete(() =>
                    {
                        foldingTween = null;
                        unfolded = true;
                    });
            }
        }
    }
}
