/*
 * Base class for menu panels. It forwards Unity lifecycle messages to overridable hooks and counts
 * its own running close or sequence coroutines. While that count is above zero the panel reports
 * busy, and Show refuses to act. Show(false) runs the subclass's DoCloseRoutine and deactivates
 * the object only after it completes. The count is reset on disable because deactivating a
 * GameObject stops its coroutines, so their RoutineEnd calls would never run.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.ui.MainMenu
{
    public class MenuPanelUi : MonoBehaviour
    {
        public bool m_Disabled;

        /// <summary>
        /// Incremented by RoutineBegin and decremented by RoutineEnd; a positive value makes IsBusy
        /// true.
        /// </summary>
        protected int m_RoutineCount = 0;
        protected Action<MenuPanelUi> m_MenuPanelEnabledAction;

        public Action<MenuPanelUi> MenuPanelEnabledAction
        {
            get { return m_MenuPanelEnabledAction; }
            set { m_MenuPanelEnabledAction = value; }
        }

        public virtual bool IsBusy
        {
            get { return m_RoutineCount > 0; }
        }

        public virtual bool CanClose
        {
            get
            {
                return !IsBusy;
            }
        }

        void Update()
        {
            UpdateMenuPanel();
        }

        void OnEnable()
        {
            OnMenuPanelEnable();
        }

        void OnDisable()
        {
            OnMenuPanelDisable();
            // Reset after the hook, since any coroutine that would have decremented the count
            // stopped when the object was deactivated.
            m_RoutineCount = 0;
        }

        void Awake()
        {
            MenuPanelAwake();
        }

        void Start()
        {
            MenuPanelStarted();
        }

        void OnDestroy()
        {
            MenuPanelDestroyed();
        }

        /// <summary>
        /// Checks only this object's own active flag, while IsVisible also requires every parent to
        /// be active.
        /// </summary>
        public bool Visble()
        {
            return gameObject.activeSelf;
        }

        protected virtual void OnMenuPanelEnable()
        {
            if (MenuPanelEnabledAction != null)
            {
                MenuPanelEnabledAction(this);
            }
        }

        protected virtual void OnMenuPanelDisable()
        {
        }

        protected virtual void UpdateMenuPanel()
        {
        }

        protected virtual void MenuPanelAwake()
        {
        }

        protected virtual void MenuPanelStarted()
        {
        }

        protected virtual void MenuPanelDestroyed()
        {
        }

        /// <summary>
        /// A busy panel ignores the call and returns null. Hiding with a close routine returns a
        /// coroutine that deactivates the object afterwards; every other case sets the active state
        /// immediately and returns null.
        /// </summary>
        public virtual Coroutine Show(bool show)
        {
            if (IsBusy)
            {
                Debug.LogWarning("Menu panel is busy, cannot show until operation is complete.");
                return null;
            }

            if (!show)
            {
                Coroutine coroutine = DoCloseRoutine();
                if (coroutine != null)
                {
                    return StartCoroutine(WaitThenDeactivate(coroutine));
                }
            }

            gameObject.SetActive(show);
            return null;
        }

        private IEnumerator WaitThenDeactivate(Coroutine doCloseRoutine)
        {
            RoutineBegin();
            yield return doCloseRoutine;
            gameObject.gameObject.SetActive(false);
            RoutineEnd();
        }

        public virtual Coroutine DoCloseRoutine()
        {
            return null;
        }

        /// <summary>
        /// Holds the busy count for the whole chain. Each function is called only after the
        /// previous coroutine finishes, and a null result is skipped without waiting.
        /// </summary>
        protected IEnumerator SequenceRoutines(Coroutine first, Func<Coroutine>[] sequencedCoroutineCalls)
        {
            RoutineBegin();
            yield return first; // wait for incoming coroutine to complete

            // begin the result coroutines
            foreach (Func<Coroutine> sequencedCoroutineCall in sequencedCoroutineCalls)
            {
                Coroutine coroutine = sequencedCoroutineCall.Invoke();
                if (coroutine != null)
                {
                    yield return coroutine;
                }
            }

            RoutineEnd();
        }

        protected void RoutineBegin()
        {
            m_RoutineCount++;
        }

        protected void RoutineEnd()
        {
            // Guards against underflow when RoutineEnd runs more often than RoutineBegin, such as
            // after the OnDisable reset.
            if (m_RoutineCount == 0)
            {
                Debug.LogWarning("Routine count already 0");
                return;
            }
            m_RoutineCount--;
        }

        protected Coroutine WaitThenInvoke(Coroutine closeChildrenRoutine, Func<Coroutine> coroutineFunc)
        {
            // Starts on this panel, so the function runs only after closeChildrenRoutine ends and
            // the panel counts as busy until then.
            return StartCoroutine(SequenceRoutines(closeChildrenRoutine, new[] { coroutineFunc }));
        }

        public bool IsVisible()
        {
            return gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Availability comes only from the serialized m_Disabled flag unless a subclass overrides
        /// this.
        /// </summary>
        public virtual bool IsAvailable()
        {
            return !m_Disabled;
        }

        public virtual bool CanGoBack()
        {
            return false;
        }

        public virtual void OnGoBack()
        {
        }
    }
}
