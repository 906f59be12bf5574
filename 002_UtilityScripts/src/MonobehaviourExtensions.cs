/*
 * Lets any MonoBehaviour host waits and delayed actions built from Utils routines, returning the
 * Coroutine so callers can yield on it or stop it. Each routine is started on the given behaviour,
 * so it belongs to that behaviour and ends with it under Unity's coroutine rules.
 * SafeStopCoroutine and RestartCoroutine keep a caller's Coroutine field either null or holding
 * the one running routine. AssignSingletonRef and ReleaseSingletonRef guard a shared instance
 * field.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public static class MonoBehaviourExtensions {
    public static Coroutine WaitForActive(this MonoBehaviour monoBehaviour, GameObject gameObject, bool active = false) {
        return monoBehaviour.StartCoroutine(Utils.WaitForActive(gameObject, active));
    }

    public static Coroutine SetActiveAndWait(this MonoBehaviour monoBehaviour, GameObject gameObject) {
        // The object is activated before the wait starts, and the wait gets the same false flag
        // that WaitForActive uses by default.
        gameObject.SetActive(true);
        return monoBehaviour.StartCoroutine(Utils.WaitForActive(gameObject, false));
    }

    public static Coroutine WaitForEnabled(this MonoBehaviour monoBehaviour, Behaviour behaviour, bool enabled) {
        return monoBehaviour.StartCoroutine(Utils.WaitForEnabled(behaviour, enabled));
    }

    public static Coroutine WaitForBool(this MonoBehaviour monoBehaviour, Utils.BoolFunc boolFunc,
                                        bool targetValue = true) {
        return monoBehaviour.StartCoroutine(Utils.WaitForBool(boolFunc, targetValue, null));
    }

    public static Coroutine WaitUntilTrue(this MonoBehaviour monoBehaviour, Utils.BoolFunc boolFunc) {
        return WaitForBool(monoBehaviour, boolFunc, true);
    }

    public static Coroutine WaitUntilFalse(this MonoBehaviour monoBehaviour, Utils.BoolFunc boolFunc) {
        return WaitForBool(monoBehaviour, boolFunc, false);
    }

    public static Coroutine DoWhenTrue(this MonoBehaviour monoBehaviour, Utils.BoolFunc boolFunc, Action action) {
        return monoBehaviour.StartCoroutine(Utils.WaitForBool(boolFunc, true, action));
    }

    public static void DoAfterFrames(this MonoBehaviour monoBehaviour, Action action, int frames = 1) {
        monoBehaviour.StartCoroutine(DoAfterFramesRoutine(monoBehaviour, frames, action));
    }

    private static IEnumerator DoAfterFramesRoutine(MonoBehaviour monoBehaviour, int frames, Action action) {
        // Yielding on the nested coroutine holds this routine until the frame wait completes, so
        // the action runs only afterwards; DoAfterFrames returns no handle for it.
        yield return monoBehaviour.StartCoroutine(Utils.WaitForEndOfFrames(frames));
        Utils.SafeInvoke(action);
    }

    public static Coroutine SetActiveAndWaitForChildren(this MonoBehaviour monoBehaviour, GameObject gameObject) {
        return monoBehaviour.StartCoroutine(Utils.SetActiveAndWaitForChildren(gameObject));
    }

    public static Coroutine WaitForSeconds(this MonoBehaviour monoBehaviour, float seconds, bool unscaledTime = false) {
        return monoBehaviour.StartCoroutine(Utils.WaitForSeconds(seconds, unscaledTime));
    }

    public static Coroutine WaitForEndOfFrame(this MonoBehaviour monoBehaviour, int frameCount) {
        return monoBehaviour.StartCoroutine(Utils.WaitForEndOfFrames(frameCount));
    }

    public static T GetComponent<T>(this MonoBehaviour component, bool includeDisabled) where T : MonoBehaviour {
        // The extra bool keeps this apart from Unity's own GetComponent<T>(): true returns the
        // first T whether enabled or not, and false returns the first enabled one, or null when
        // all are disabled.
        return includeDisabled ? component.GetComponent<T>() : component.GetFirstEnabledComponent<T>();
    }

    public static T GetFirstEnabledComponent<T>(this MonoBehaviour component) where T : MonoBehaviour {
        T[] components = component.GetComponents<T>();
        return components.FirstOrDefault(c => c.enabled);
    }

    public static Coroutine WaitForNextMouseClick(this MonoBehaviour behaviour, int mouseButton = -1) {
        return behaviour.StartCoroutine(Utils.WaitForNextMouseClickRoutine(mouseButton));
    }

    // null the coroutine after stopping
    public static void SafeStopCoroutine(this MonoBehaviour behaviour, ref Coroutine coroutine) {
        if (coroutine != null) {
            // don't attempt to stop if game object has been destroyed
            if (behaviour != null && behaviour.gameObject.activeInHierarchy) {
                behaviour.StopCoroutine(coroutine);
            }
            coroutine = null;
        }
    }

    // stop the coroutine if needed, then start it again
    public static void RestartCoroutine(this MonoBehaviour behaviour, ref Coroutine coroutine, IEnumerator routineFunc) {
        // Stopping before overwriting the ref keeps at most one routine tracked by the caller's
        // field; otherwise the old routine would keep running with no handle left to stop it.
        behaviour.SafeStopCoroutine(ref coroutine);
        coroutine = behaviour.StartCoroutine(routineFunc);
    }

    public static void AssignSingletonRef<T>(this T behaviour, ref T instanceRef) {
        // The first caller wins; a later one only logs an error and leaves the existing reference
        // in place.
        if (instanceRef == null) {
            instanceRef = behaviour;
        } else {
            Debug.LogErrorFormat("Singleton value for type {0} has already been assigned", typeof(T));
        }
    }

    public static void ReleaseSingletonRef<T>(this T behaviour, ref T instanceRef) where T : Behaviour {
        // The field is cleared only while it still refers to this behaviour, so a duplicate that
        // lost in AssignSingletonRef cannot wipe the live instance when it is released.
        if (instanceRef == behaviour) {
            instanceRef = null;
        }
    }
}
