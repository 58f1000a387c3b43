/*
 * Shows a full-screen loading overlay with a fill bar, moves the bar forward in steps and hides
 * everything with a fade. Two sequences share the state: loadingBarFade fades the bar in, and
 * loadingBarTween handles fill, finish and hide. Each sequence sets its own field back to null
 * when it completes. IsProgressing stays true while either one exists. ProgressLoadingBar and
 * FinishLoadingBar restart one shared coroutine that ends one frame after IsProgressing turns
 * false, and they hand back its YieldInstruction.
 */
namespace  ZafehouseDiaries.Unity.Directors
{
	using System;
	using System.Collections;
	using DG.Tweening;
	using Dalrolin.Unity;
	using UnityEngine;
	using UnityEngine.UI;

	public class LoadingScreenDirector : Singleton<LoadingScreenDirector>
	{
		public static bool IsProgressing => Instance.loadingBarFade != null || Instance.loadingBarTween != null;

		[SerializeField] GameObject loadingCanvas;
		[SerializeField] CanvasGroup loadingScreenOverlay;
		[SerializeField] Image loadingBarBackground;
		[SerializeField] Image loadingBar;
		Sequence loadingBarFade, loadingBarTween;
		static float lastTarget = 0;
		static IEnumerator animationCoroutine;

		public static void ShowLoadingScreen()
		{

			TweenUtilities.NullTween( ref Instance.loadingBarFade );
			TweenUtilities.NullTween( ref Instance.loadingBarTween );

			// Resets the step base, so the next ProgressLoadingBar() call without an argument goes
			// to 0.1.
			lastTarget = 0;
			
			Instance.loadingCanvas.Activate();

			Instance.loadingScreenOverlay.alpha = 1;
			Instance.loadingScreenOverlay.gameObject.Activate();

			Instance.loadingBar.color = Instance.loadingBar.color.WithAlpha( 0 );
			Instance.loadingBarBackground.color = Instance.loadingBarBackground.color.WithAlpha( 0 );

			Instance.loadingBar.fillAmount = 0;
			Instance.loadingBarFade = DOTween.Sequence();
			// The overlay is opaque right away, but the bar stays invisible for half a second and
			// then fades in over one second.
			Instance.loadingBarFade.AppendInterval(0.5f);
			Instance.loadingBarFade.Append( Instance.loadingBarBackground.DOFade( 1, 1 ) );
			Instance.loadingBarFade.Join( Instance.loadingBar.DOFade( 1, 1 ) );
			Instance.loadingBarFade.OnComplete( () => Instance.loadingBarFade = null );
		}

		static IEnumerator DoAnimation()
		{
			while( IsProgressing ) yield return null;

			yield return null;
			animationCoroutine = null;
		}

		public static void HideLoadingScreen()
		{
			TweenUtilities.NullTween( ref Instance.loadingBarFade );
			TweenUtilities.NullTween( ref Instance.loadingBarTween );

			Instance.loadingBarTween = DOTween.Sequence();
			// Both fades join at the start of the sequence, so the overlay fade begins 0.75s in,
			// and the canvas turns off about 3.25s after the call.
			Instance.loadingBarTween.Join( Instance.loadingBarBackground.DOFade( 0, .5f ) );
			Instance.loadingBarTween.Join( Instance.loadingBar.DOFade( 0, .5f ) );
			Instance.loadingBarTween.AppendInterval( 0.25f );
			Instance.loadingBarTween.Append( Instance.loadingScreenOverlay.DOFade( 0, 2.5f ) );
			Instance.loadingBarTween.OnComplete( () => 
			{
				Instance.loadingBarTween = null;
				Instance.loadingCanvas.Deactivate();
				Instance.loadingScreenOverlay.gameObject.Deactivate();
			} );
		}

		public static YieldInstruction ProgressLoadingBar( float totalPercent = -1)
		{
			// A negative argument steps 0.1 past the last target, for example 0.3 to 0.4.
			if( totalPercent < 0 )
			{
				totalPercent = lastTarget + 0.1f;
			}
			totalPercent = Mathf.Clamp01( totalPercent );
			// A target below the current fill returns null with no animation and no wait, and
			// lastTarget stays as it was.
			if( totalPercent < Instance.loadingBar.fillAmount )
				return null;

			lastTarget = totalPercent;

			TweenUtilities.NullTween( ref Instance.loadingBarTween );
			Instance.loadingBarTween = DOTween.Sequence();
			// Each step takes a duration drawn from Rng.Range between 0.05 and 0.1 seconds.
			Instance.loadingBarTween.Append( Instance.loadingBar.DOFillAmount( totalPercent, Dalrolin.Core.Rng.Range( 0.05f, 0.1f ) ).SetEase(Ease.OutSine) );
			Instance.loadingBarTween.OnComplete( () => Instance.loadingBarTween = null);

			return Instance.RestartCoroutine( ref animationCoroutine, DoAnimation() );
		}

		public static YieldInstruction FinishLoadingBar(Action onFinish)
		{
			TweenUtilities.NullTween( ref Instance.loadingBarFade );
			TweenUtilities.NullTween( ref Instance.loadingBarTween );

			Instance.loadingBarTween = DOTween.Sequence();
			Instance.loadingBarTween.Append( Instance.loadingBar.DOFillAmount( 1, 1 ) );
			Instance.loadingBarTween.AppendInterval( 1f );
			// onFinish runs before the hide starts. HideLoadingScreen assigns a new
			// loadingBarTween within this same callback, so IsProgressing stays true and the
			// returned wait also covers the fade-out.
			Instance.loadingBarTween.OnComplete( () =>
			{
				Instance.loadingBarTween = null;
				onFinish();
				HideLoadingScreen();
			} );

			return Instance.RestartCoroutine( ref animationCoroutine, DoAnimation() );
		}
	}
}
