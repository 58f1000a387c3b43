/*
 * Plays an intro movie and its audio on a canvas, lets any key or left click skip it, then fades
 * it out, moves the world camera to the main menu position and hides itself. StartMovie resets the
 * flags and starts PlayMovie. PlayMovie waits for the texture, plays for up to 12 seconds, then
 * calls Skip, which swaps in StopMovie. The running coroutine is always held in movieCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Dalrolin.Unity;
using UnityEngine;
using ZafehouseDiaries.Unity;
using ZafehouseDiaries.Unity.Cameras;
using Screen = UnityEngine.Screen;

public class IntroMovieLogic : Singleton<IntroMovieLogic> {
	[SerializeField] private CanvasGroup mainCanvasGroup = null;
	[SerializeField] private CanvasGroup movieCanvasGroup = null;

	[SerializeField] private UnityEngine.UI.RawImage movieImage = null;
	[SerializeField] private MovieTexture movieTexture = null;

	[SerializeField] private AudioSource movieAudio = null;

	private bool stoppingMovie = false;
	private bool isMoviePlaying = false;

	private IEnumerator movieCoroutine = null;

	private Color fadeColour = Color.black;

	/// <summary>
	/// The object starts hidden, and StartMovie activates it.
	/// </summary>
	private void Awake() {
		GameObjects.Deactivate(Instance.gameObject);
	}

	public static void StartMovie() {
		Instance.stoppingMovie = false;
		Instance.isMoviePlaying = true;
		Instance.mainCanvasGroup.alpha = 1;

		GameObjects.Activate(Instance.gameObject);

		UnityEngine.Screen.showCursor = false;

		Instance.movieTexture.Stop();
		Instance.movieAudio.Stop();

		Instance.movieAudio.volume = GameOptionsManager.GetMasterVolume();

		Instance.RestartCoroutine(ref Instance.movieCoroutine, Instance.PlayMovie());
	}

	private IEnumerator PlayMovie() {
		while (!movieTexture.isReadyToPlay) {
			yield return null;
		}

		// Unscaled time keeps the 12-second cap working even if the time scale is paused.
		float endTime = Time.unscaledTime + 12.0f;
		bool skipped = false;

		Instance.movieTexture.Play();
		Instance.movieAudio.Play();

		Instance.movieCanvasGroup.DOFade(1.0f, 0.05f);

		while (movieTexture.isPlaying) {
			if (Input.anyKeyDown || Input.GetMouseButtonDown(0)) {
				skipped = true;
				break;
			}

			if (Time.unscaledTime > endTime) {
				break;
			}

			yield return null;
		}

		movieCoroutine = null;

		Skip(skipped);
	}

	private void Skip(bool skipped) {
		stoppingMovie = true;
		StopAndNullCoroutine(ref movieCoroutine);

		UnityEngine.Screen.showCursor = true;

		RestartCoroutine(ref movieCoroutine, StopMovie(skipped));
	}

	private IEnumerator StopMovie(bool skipped) {
		// A skipped movie gets zero-length fades. A movie that ran to its end fades video over 2.5
		// seconds and audio over 1 second.
		float fadeInTime = skipped ? 0.0f : 2.5f;
		float fadeOutTime = skipped ? 0.0f : 1.0f;

		float originalAudioVolume = movieAudio.volume;

		float fadeVideoValue = 1.0f;
		float fadeAudioValue = 1.0f;

		DG.Tweening.Tweener fadeVideoTween = DOTween.To(() => fadeVideoValue, x => fadeVideoValue = x, 0.0f, fadeInTime).SetEase(Ease.InExpo);
		DG.Tweening.Tweener fadeAudioTween = DOTween.To(() => fadeAudioValue, x => fadeAudioValue = x, 0.0f, fadeOutTime).SetEase(Ease.Linear);

		while (fadeVideoTween.IsActive() || fadeAudioTween.IsActive()) {
			// A key or click during the fade cuts picture and sound at once.
			if (Input.anyKeyDown || Input.GetMouseButtonDown(0)) {
				movieCanvasGroup.alpha = 0.0f;
				movieAudio.volume = 0.0f;
				break;
			}
			else { 
				movieCanvasGroup.alpha = fadeVideoValue;
				movieAudio.volume = originalAudioVolume * fadeAudioValue;
			}
			yield return null;
		}

		movieCanvasGroup.alpha = 0.0f;

		movieTexture.Stop();
		movieAudio.Stop();

		stoppingMovie = false;

		// Only a movie that ended on its own waits a second before the camera moves.
		if (!skipped) {
			yield return new WaitForSeconds(1.0f);
		}

		WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.MainMenu, true, true, false);

		// Waits one frame after the camera move before hiding the object.
		yield return null;

		Dalrolin.Unity.GameObjects.Deactivate(gameObject);

		movieCoroutine = null;
	}
}
