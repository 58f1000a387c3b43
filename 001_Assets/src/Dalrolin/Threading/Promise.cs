using System;
using System.Collections;
using System.Collections.Generic;

using Dalrolin.Unity;

namespace Dalrolin.Threading {

	/// <summary>
	/// An alternative to Task (which isn't supported on all platforms we target).
	/// Designed to be a lightweight, unity-specific Promise.  Essentially allows
	/// for a way to run certain tasks such that the main unity thread gets some
	/// frame clearance.  I.e. without it, loops like 'while(true) ...' will happen
	/// on the same frame, freezing the application.
	/// </summary>
	public class Promise {

		#region STATIC MEMBERS

		static Stack<Promise> freePromises = new Stack<Promise>();

		#endregion

		#region PRIVATE MEMBERS

		private Promise() {}

		IEnumerator runningCoroutine;

		bool recycled;
		bool killed;

		Action onComplete;

		/// <summary>
		/// The coroutine is kept so that Kill can stop the same instance later.
		/// </summary>
		void Start(IEnumerator coroutine) {
			this.runningCoroutine = coroutine;
			Dalrolin.Unity.Events.StartGlobalCoroutine(runningCoroutine);
		}
		public void Kill() {
			// Kill is idempotent, so Recycle can call it even after the coroutine has already been
			// stopped.
			if (killed) return;
			Dalrolin.Unity.Events.StopGlobalCoroutine(runningCoroutine);
			runningCoroutine = null;
			killed = true;
		}

		private static Promise GetFreePromise() {

			Promise p;

			if (freePromises.Count > 0) {
				p = freePromises.Pop();
			}
			else {
				p = new Promise();
			}

			// Pooled promises keep the state of their last use, so every flag and the callback are
			// reset here before the promise is reused.
			p.recycled = false;
			p.killed = false;
			p.onComplete = null;

			return p;

		}
		public static void KillAndNullPromise(ref Promise promise, bool recycle = false) {
			if (promise != null) {
				if (recycle) {
					promise.Recycle();
				}
				else {
					promise.Kill();
				}
			}
			promise = null;
		}
		public void Recycle() {
			// The flag guards against pushing the same promise onto the pool twice, which would
			// hand one object to two callers.
			if (recycled) return;

			Kill();

			freePromises.Push(this);
			recycled = true;
		}

		#endregion

		#region BEHAVIOR

		static IEnumerator FrameAction(Action frameAction, float waitTime, Func<float> timeProvider, Promise parentPromise = null) {
			if (waitTime > 0f && timeProvider != null) {
				// The deadline is fixed once from the provider, so a provider whose clock pauses
				// will also pause the wait until it moves on.
				float tickTime = timeProvider() + waitTime;
				while (tickTime > timeProvider()) {
					yield return null;
				}
			}
			else {
				// With no delay or no time provider, the action still waits exactly one frame.
				yield return null;
			}

			if (frameAction != null) {
				frameAction();
			}

			// onComplete runs after the action and before Kill; the promise goes back to the pool
			// only when its holder recycles it.
			if (parentPromise != null && parentPromise.onComplete != null) parentPromise.onComplete();
			if (parentPromise != null) parentPromise.Kill();
		}

		static IEnumerator WhenAction(Action frameAction, Func<bool> predicate, Promise parentPromise = null) {

			while (predicate() == false) {
				yield return null;
			}

			if (frameAction != null) {
				frameAction();
			}

			if (parentPromise != null && parentPromise.onComplete != null) parentPromise.onComplete();
			if (parentPromise != null) parentPromise.Kill();
		}

		#endregion

		#region STATIC FUNCTIONS (Promise-Creation)

		public static void DoNextFrame(Action frameAction) {
			// No promise is created here, so a next-frame action cannot be killed or given an
			// OnComplete callback.
			Events.StartGlobalCoroutine(FrameAction(frameAction, 0, null));
		}
		public static Promise DoAfterSeconds(Action frameAction, float seconds, Func<float> timeProvider) {
			if (timeProvider == null) throw new ArgumentNullException("Time provider must not be null!");

			Promise p = GetFreePromise();
			p.Start(FrameAction(frameAction, seconds, timeProvider, p));

			return p;
		}
		public static Promise DoAfterSeconds(Action frameAction, float seconds, bool useUnityTime = true) {
			// The flag picks unscaled Unity time when true and TimeManager.Time when false.
			return DoAfterSeconds(frameAction, seconds, ()=> useUnityTime ? UnityEngine.Time.unscaledTime : TimeManager.Time);
		}

		public static Promise DoWhen(Action frameAction, Func<bool> predicate) {

			Promise p = GetFreePromise();
			p.Start(WhenAction(frameAction, predicate, p));
			return p;
		}

		#endregion

		#region INSTANCE FUNCTIONS (Behavioral)

		public void OnComplete(Action callback) {
			// Only one completion callback is kept; a later call replaces the earlier one.
			onComplete = callback;
		}

		#endregion

	}
}
