/*
 * Drives a list of GameObjects through a timed on/off pattern: one object at a time in an endless
 * loop, or turning them on cumulatively and then holding all-on and all-off phases. Awake records
 * each object's active state, OnEnable starts a cycle when m_StartOnEnable is set, and StopCycler,
 * which OnDisable also calls, ends the loop and restores the recorded states. Null entries take a
 * time slot but are never touched. Timing follows scaled or unscaled time according to
 * m_UnscaledTime.
 */
using System.Collections;
using UnityEngine;

public class ObjectCycler : MonoBehaviour {

    public bool m_UnscaledTime;
    [Tooltip ("Length of time each object should be enabled for")]
    public float m_EnabledTime = 1;
    [Tooltip ("Objects to cycle, may contain null (\"none\") objects")]
    public GameObject[] m_Objects;
    [Tooltip ("Start cycle on enable, otherwise has to be called manualy.")]
    public bool m_StartOnEnable = true;
    [Tooltip ("For Non Single. At start of cycle, leave all objects disabled for this length of time")]
    public float m_AllOffTime;
    [Tooltip ("For Non Single. At start of cycle, leave all objects enabled for this length of time")]
    public float m_AllOnTime;
    [Tooltip ("Enable each object individually, otherwise each object comes on and stays on until cycle complete")]
    public bool m_Single;
    [Tooltip ("If true then start time is always 0.")]
    public bool m_FixedStartTime;

    protected bool[] m_EnabledStates;
    protected Coroutine m_Coroutine;

    private void Awake () {
        SaveEnabledStates ();
    }

    private void OnEnable () {
        if (m_StartOnEnable) {
            StartCycler ();
        }
    }
    public void StartCycler () {
        // Stopping every coroutine on this behaviour, nested waits included, keeps a second call
        // from running two loops over the same objects.
        StopAllCoroutines ();
        if (m_Single) {
            StartCoroutine (CycleSingleRoutine ());
        } else {
            StartCoroutine (SequenceRoutine ());
        }
    }
    public void StopCycler () {
        StopAllCoroutines ();
        RestoreEnabledStates ();
    }
    private void OnDisable () {
        StopCycler ();
    }

    private void RestoreEnabledStates () {
        // States are read by position, so m_Objects must keep the length and order it had in
        // Awake.
        for (int i = 0; i < m_Objects.Length; i++) {
            if (m_Objects[i] != null) {
                m_Objects[i].SetActive (m_EnabledStates[i]);
            }
        }
    }

    private void SaveEnabledStates () {
        m_EnabledStates = new bool[m_Objects.Length];
        for (int i = 0; i < m_Objects.Length; i++) {
            m_EnabledStates[i] = (m_Objects[i] != null) && m_Objects[i].activeSelf;
        }
    }

    private void SetEnabled (bool enableObjects) {
        foreach (GameObject gameObject in m_Objects) {
            if (gameObject != null) {
                gameObject.SetActive (enableObjects);
            }
        }
    }

    /// <summary>
    /// Each pass turns objects on one per m_EnabledTime, holds them all on for m_AllOnTime, turns
    /// them all off, and waits m_AllOffTime. The next pass starts by turning everything off again.
    /// </summary>
    private IEnumerator SequenceRoutine () {
        while (true) {
            yield return StartCoroutine (CycleAllOnRoutine ());

            yield return StartCoroutine (Utils.WaitForSeconds (m_AllOnTime, m_UnscaledTime));

            SetEnabled (false);

            yield return StartCoroutine (Utils.WaitForSeconds (m_AllOffTime, m_UnscaledTime));

        }
    }

    private void EnableObject (int objectIndex, bool objectEnabled) {
        if (m_Objects[objectIndex] != null) {
            m_Objects[objectIndex].SetActive (objectEnabled);
        }
    }
    private IEnumerator CycleSingleRoutine () {

        SetEnabled (false);
        if (m_Objects.Length == 0) {
            yield break;
        }

        int currentlyEnabledObject = -1;
        float startTime = m_FixedStartTime ? 0 : CurrentTime ();

        while (true) {

            float timeSinceStart = CurrentTime () - startTime;
            // The slot comes from elapsed time rather than a frame counter, so a long frame skips
            // objects instead of drifting: with m_EnabledTime 1 and three objects, 4.5 seconds
            // floors to 4, and 4 modulo 3 gives index 1. A fixed start of 0 ties the slot to
            // absolute game time.
            int newEnabledObject = (int) System.Math.Floor (timeSinceStart / m_EnabledTime) % m_Objects.Length;

            if (currentlyEnabledObject != newEnabledObject) {
                if (currentlyEnabledObject != -1) {
                    // disable previously enabled object if there is one
                    EnableObject (currentlyEnabledObject, false);
                }
                EnableObject (newEnabledObject, true);

                currentlyEnabledObject = newEnabledObject;
            }

            yield return null;
        }
    }

    private IEnumerator CycleAllOnRoutine () {
        SetEnabled (false);
        if (m_Objects.Length == 0) {
            yield break;
        }

        int currentlyEnabledObjects = 0;
        float startTime = CurrentTime ();

        while (currentlyEnabledObjects < m_Objects.Length) {

            float timeSinceStart = CurrentTime () - startTime;
            // Ceiling turns an object on as soon as its slot begins: with m_EnabledTime 1, 0
            // seconds enables none, 0.2 enables the first, and 1.5 enables the first two. The
            // count is capped at the array length, and reaching that cap ends the loop.
            int enabledObjects = (int) System.Math.Ceiling (timeSinceStart / m_EnabledTime);
            if (enabledObjects > m_Objects.Length) {
                enabledObjects = m_Objects.Length;
            }

            for (int i = currentlyEnabledObjects; i < enabledObjects; i++) {
                EnableObject (i, true);
            }

            currentlyEnabledObjects = enabledObjects;

            yield return null;
        }
    }

    private float CurrentTime () {
        return m_UnscaledTime ? Time.unscaledTime : Time.time;
    }

}
