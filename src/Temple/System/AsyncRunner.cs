/*
 * Runs coroutines on a shared component that is created on first use, on a new GameObject named
 * [AsyncRunner]. The static helpers wrap a routine, async operation, WWW request or delay in a
 * small coroutine that waits and then invokes the caller's callback. If that object is destroyed,
 * OnDestroy clears the static reference and the next call creates a fresh one.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Temple.System
{
    public class AsyncRunner : MonoBehaviour
    {
        private static AsyncRunner _runnerInstance;


        #region INIT & HELPERS

        private static AsyncRunner RunnerInstance
        {
            get
            {
                // Unity's overloaded bool check also treats a destroyed runner as missing, so a
                // new one is built.
                if (_runnerInstance)
                    return _runnerInstance;

                GameObject runnerObject = new GameObject("[AsyncRunner]");
                _runnerInstance = runnerObject.AddComponent<AsyncRunner>();
                return _runnerInstance;
            }
        }

        private void OnDestroy()
        {
            _runnerInstance = null;
        }

        #endregion


        #region STATIC METHODS

        public static Coroutine StartAsync(AsyncOperation async, Action finishedAction)
        {
            return RunnerInstance.StartCoroutine(WaitForAsyncRoutine(async, finishedAction));
        }

        public static Coroutine StartRoutine(IEnumerator routine, Action finishedAction)
        {
            return RunnerInstance.StartCoroutine(WaitForCoroutineRoutine(routine, finishedAction));
        }

        public static void StopRoutine(Coroutine routine)
        {
            RunnerInstance.StopCoroutine(routine);
        }

        public static Coroutine StartWWW(WWW www, Action onSucceeded, Action onError)
        {
            return RunnerInstance.StartCoroutine(WaitForWwwRoutine(www, onSucceeded, onError));
        }

        public static Coroutine StartRoutine(IEnumerator routine)
        {
            return RunnerInstance.StartCoroutine(routine);
        }

        public static Coroutine Delay(Action action, float seconds)
        {
            return RunnerInstance.StartCoroutine(DelayCallRoutine(action, seconds));
        }

        public static Coroutine DelayFrames(Action action, int frameCount = 1)
        {
            return RunnerInstance.StartCoroutine(DelayFramesCallRoutine(action, frameCount));
        }

        #endregion


        #region COROUTINES

        private static IEnumerator WaitForAsyncRoutine(AsyncOperation async, Action finishedAction)
        {
            while (!async.isDone)
                yield return null;

            // The callback is invoked without a null check, so callers must pass one; only the WWW
            // helper accepts null callbacks.
            finishedAction();
        }

        private static IEnumerator WaitForCoroutineRoutine(IEnumerator coroutine, Action finishedAction)
        {
            // Yielding an IEnumerator runs it as a nested coroutine and resumes only after it
            // ends.
            yield return coroutine;
            finishedAction();
        }

        private static IEnumerator WaitForWwwRoutine(WWW www, Action onSucceeded, Action onError)
        {
            yield return www;

            // A null or empty error string counts as success.
            if (string.IsNullOrEmpty(www.error))
                onSucceeded?.Invoke();
            else
                onError?.Invoke();
        }

        private static IEnumerator DelayCallRoutine(Action action, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }

        private static IEnumerator DelayFramesCallRoutine(Action action, int frameCount)
        {
            // With frameCount 1 the action waits one frame; with 0 or less the loop is skipped, so
            // the action runs inside StartCoroutine before it returns.
            for (int i = 0; i < frameCount; i++)
                yield return null;

            action();
        }

        #endregion

    }
}
