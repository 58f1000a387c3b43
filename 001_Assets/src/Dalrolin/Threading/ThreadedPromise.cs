using System;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;

using Dalrolin.Unity;

namespace Dalrolin.Threading {

	/// <summary>
	/// A 'Promise'-ish object that essentially executes code on a separate
	/// thread (i.e. not the main unity thread).  This allows us to process
	/// actions that may lag the application if done on the unity thread.
	/// 
	/// This object also provides the mechanism to execute code back on the
	/// unity thread, this is a necessary callback/context switch in order
	/// to perform unity-specific calls that require such context.
	/// 
	/// That means you can 'Then' off a separate thread, to the main unity
	/// thread, then back to a separate thread, and so-on.
	/// 
	/// It should be noted, the rest of the exception handling for unity
	/// may not be enabled for threaded promises until the main thread is
	/// active again via a separate 'Then' call. Otherwise exceptions on
	/// separate threads result in the application closing completely.
	/// 
	/// Failing to handle exceptions can result in the unity editor crashing.
	/// Always use the 'Fail' function on the promise to avoid this.
	/// Of-course the exception may not be caught either if the promise
	/// is applied synchronously, nevermind.  However the important point
	/// is that any exceptions within a threaded promise (i.e. AsyncThen)
	/// must have an accompanying 'Fail' callback, otherwise BAD THINGS happen.
	/// </summary>
	public class ThreadedPromise {

		#region STATIC FUNCTIONS

		static Stack<ThreadedPromise> threadedPromisePool = new Stack<ThreadedPromise>(8);
		static ThreadedPromise GetFreeThreadedPromise() {
			lock (threadedPromisePool) {
				if (threadedPromisePool.Count > 0) {
					ThreadedPromise tp = threadedPromisePool.Pop();
					tp.complete = false;
					tp.activeCallback = null;
					tp.recycled = false;
					tp.recycleWhenDone = false;
					return tp;
				}
				else return new ThreadedPromise();
			}
		}

		/// <summary>
		/// Starts the promise chain.
		/// </summary>
		/// <param name="callback">The action to perform when the chain starts.</param>
		/// <param name="autoRecycle">Should the promise be recycled when no further actions execute?</param>
		/// <returns></returns>
		public static ThreadedPromise Start(Action callback, bool autoRecycle = false) {
			ThreadedPromise tp = GetFreeThreadedPromise();
			// Set after the first callback, which runs before Then returns, so the promise is
			// still usable for chaining and is recycled when the last chained action finishes.
			tp.Then(callback);
			tp.recycleWhenDone = autoRecycle;
			return tp;
		}

		/// <summary>
		/// Starts an async promise chain.
		/// </summary>
		/// <param name="callback">The asynchronous action to perform.</param>
		/// <param name="autoRecycle">Should the promise be recycled when no further actions execute?</param>
		/// <returns></returns>
		public static ThreadedPromise AsyncStart(Action callback, bool autoRecycle = false) {
			ThreadedPromise tp = GetFreeThreadedPromise();
			tp.recycleWhenDone = autoRecycle;
			tp.AsyncThen(callback);
			return tp;
		}

		#endregion

		#region MEMBER VARIABLES

		/// <summary>
		/// Guarded by a lock on itself, as the main thread and a pool thread both use it.
		/// </summary>
		Queue<Action> callbacks = new Queue<Action>();
		/// <summary>
		/// In step with callbacks: whether each queued action runs on the thread pool.
		/// </summary>
		Queue<bool> threadedCallbacks = new Queue<bool>();

		Action activeCallback;
		Action<Exception> errorCallback;

		bool recycleWhenDone;
		bool recycled;
		bool complete;

		#endregion

		#region RECYLCING

		/// <summary>
		/// Runs the callback right away if nothing is active, otherwise queues it
		/// to run (not on the thread pool) after the active one.
		/// </summary>
		/// <param name="callback"></param>
		/// <returns></returns>
		public ThreadedPromise Then(Action callback) {
			if (recycled) throw new Exception("A promise cannot be used once it has been recycled!");
			// A chain with nothing active runs the callback synchronously on the calling thread
			// before Then returns.
			lock (callbacks) {
				if (activeCallback == null) Run(callback, false);
				else {
					callbacks.Enqueue(callback);
					// The flag records whether the queued action should later run on the thread
					// pool or on the main thread.
					threadedCallbacks.Enqueue(false);
				}
			}
			return this;
		}
		/// <summary>
		/// Use this last in your chain of promise 'then' calls, or manually call ":Recycle"
		/// on the promise object.  Failing to recycle resulting promises will put extra
		/// pressure on the garbage collector, which in turn decreases application performance.
		/// </summary>
		/// <param name="recycle"></param>
		/// <returns></returns>
		public YieldInstruction YieldUntilComplete(bool recycle = false) {
			if (recycled) throw new Exception("A promise cannot be used once it has been recycled!");
			// A coroutine that waits frame by frame until the chain has completed, then recycles
			// if asked; yielding it waits for it.
			return Events.StartGlobalCoroutine(new WaitUntil(() => {
				if (!IsComplete) return false;
				if (recycle) Recycle();
				return true;
			}));
		}

		/// <summary>
		/// Note this action will run on the thread pool!  Any unity-specific functions in it
		/// simply won't behave as you might expect - and will likely cause an error.
		/// </summary>
		/// <param name="callback"></param>
		/// <returns></returns>
		public ThreadedPromise AsyncThen(Action callback) {
			if (recycled) throw new Exception("A promise cannot be used once it has been recycled!");
			lock (callbacks) {
				if (activeCallback == null) Run(callback, true);
				else {
					callbacks.Enqueue(callback);
					threadedCallbacks.Enqueue(true);
				}
			}
			return this;
		}

		private void Run(Action callback, bool threaded) {
			activeCallback = callback;
			if (threaded) {
				// Process picks up activeCallback from the field, so the field must be set before
				// the work item is queued. The promise as state marks a run on the pool.
				ThreadPool.QueueUserWorkItem(Process, this);
			}
			else {
				Process(null);
			}
		}

		private void Process(object context) {
			try {
				activeCallback();
				lock (callbacks) {
					// Queued actions are started from inside Process. A synchronous follow-up to
					// an action that ran on the pool (context set) waits for the main thread's
					// next update.
					if (callbacks.Count > 0) {
						Action nextAction = callbacks.Dequeue();
						bool threadedAction = threadedCallbacks.Dequeue();
						if (context != null && !threadedAction) {
							activeCallback = nextAction;
							Events.OnUpdateEvent += RunOnMainThread;
						}
						else Run(nextAction, threadedAction);
					}
					else {
						activeCallback = null;
						complete = true;
						if (recycleWhenDone) Recycle();
					}
				}
			}
			catch(Exception e) {
				// The chain stops: what is queued is dropped and the promise completes, so it can
				// be waited on, recycled and used again. Without a Fail callback the exception is
				// logged.
				lock (callbacks) {
					callbacks.Clear();
					threadedCallbacks.Clear();
					activeCallback = null;
					complete = true;
				}
				if (errorCallback != null)
					errorCallback(e);
				else
					Debug.LogException(e);
				if (recycleWhenDone) Recycle();
			}
		}

		private void RunOnMainThread() {
			Events.OnUpdateEvent -= RunOnMainThread;
			lock (callbacks) Run(activeCallback, false);
		}
		public ThreadedPromise Fail(Action<Exception> callback) {
			if (recycled) throw new Exception("A promise cannot be used once it has been recycled!");
			errorCallback = callback;
			return this;
		}

		/// <summary>
		/// Only manually recycle the promise if it's IMPORTANT!  Typically auto-recycling should handle that.
		/// </summary>
		/// <returns></returns>
		public bool Recycle() {
			if (recycled) throw new Exception("A promise cannot be used once it has been recycled!");
			// A promise is only pooled once its chain has completed, whether it finished its whole
			// queue or stopped at an error; otherwise nothing happens and false is returned.
			if (activeCallback != null || !complete) return false;
			errorCallback = null;
			callbacks.Clear();
			threadedCallbacks.Clear();
			recycled = true;
			// The queue and flag queue are reused with the object; only complete, activeCallback,
			// recycled and recycleWhenDone are reset when it is popped.
			lock (threadedPromisePool) threadedPromisePool.Push(this);
			return true;
		}
		#endregion

		public bool IsComplete { get { return complete; } }

	}
}
