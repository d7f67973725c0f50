using System.Collections;
using UnityEngine;

namespace Geogylph.Framework.AsyncTask
{
    /// <summary>
    /// A coroutine run by a hidden object that lasts across scene loads, for callers that are no MonoBehaviour.
    /// </summary>
    public class AsyncTask
    {
        private static Runner _runner;
        private readonly IEnumerator _routine;
        private Coroutine _coroutine;

        /// <summary>
        /// Wraps the routine; starts it at once when autoStart is set.
        /// </summary>
        public AsyncTask(IEnumerator routine, bool autoStart = true)
        {
            _routine = routine;
            if (autoStart)
            {
                Start();
            }
        }

        /// <summary>
        /// Starts the routine; it runs to its first yield now.
        /// </summary>
        public void Start()
        {
            if (_runner == null)
            {
                var runnerObject = new GameObject("AsyncTaskRunner");
                Object.DontDestroyOnLoad(runnerObject);
                _runner = runnerObject.AddComponent<Runner>();
            }
            _coroutine = _runner.StartCoroutine(_routine);
        }

        /// <summary>
        /// Stops the routine.
        /// </summary>
        public void Stop()
        {
            if (_coroutine != null && _runner != null)
            {
                _runner.StopCoroutine(_coroutine);
            }
        }

        private class Runner : MonoBehaviour
        {
        }
    }
}
