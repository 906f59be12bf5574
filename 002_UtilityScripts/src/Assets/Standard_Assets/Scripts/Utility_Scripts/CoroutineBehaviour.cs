using System;
using System.Collections;
using UnityEngine;

namespace Assets.Standard_Assets.Scripts.Utility_Scripts
{
    /// <summary>
    /// A component that runs one coroutine routine on its object: Invoke starts it afresh, Stop ends
    /// it, Running tells whether it is under way.
    /// </summary>
    public class CoroutineBehaviour : MonoBehaviour
    {
        private Func<IEnumerator> m_Routine;
        private Coroutine m_Coroutine;
        private bool m_Running;

        public static CoroutineBehaviour Add(GameObject gameObject, Func<IEnumerator> routine)
        {
            CoroutineBehaviour behaviour = gameObject.AddComponent<CoroutineBehaviour>();
            behaviour.m_Routine = routine;
            return behaviour;
        }

        public bool Running()
        {
            return m_Running;
        }

        /// <summary>
        /// Starts the routine, stopping a run that is under way first.
        /// </summary>
        public void Invoke()
        {
            m_Running = true;
            this.RestartCoroutine(ref m_Coroutine, Run());
        }

        public void Stop()
        {
            this.SafeStopCoroutine(ref m_Coroutine);
            m_Running = false;
        }

        private IEnumerator Run()
        {
            // Stepped here, so that stopping this coroutine stops the routine too.
            IEnumerator routine = m_Routine();
            while (routine.MoveNext())
            {
                yield return routine.Current;
            }
            m_Running = false;
            m_Coroutine = null;
        }

        // Disabling the object ends its coroutines.
        void OnDisable()
        {
            m_Coroutine = null;
            m_Running = false;
        }
    }
}
