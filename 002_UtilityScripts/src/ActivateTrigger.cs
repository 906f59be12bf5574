/*
 * Responds to colliders entering or leaving this object's trigger by acting on a target. When no
 * target is set, the target is this GameObject. Depending on onExit, OnTriggerEnter or
 * OnTriggerExit passes each collider through Ignore and then DoActivateTrigger. DoActivateTrigger
 * counts down currentTriggerCount and applies the chosen Mode. Awake runs Init, which lets an
 * IActiveTriggerFilter on the same object set filterDelegate. It then runs Reset, which loads the
 * countdown from triggerCount.
 */
using UnityEngine;

// Simple Trigger Activator.
// Attach to any trigger collider.  When a collider enters (default) or
// exits (onExit=true) the trigger volume, it will activate the target.
//
// Options: 
// 1. Turn on the target GameObject
// 2. Replace the target with source.
// 3. Activate a trigger in the target.
// 4. Activate an animation in the target.
// 5. Enable a named behaviour in the target.
// 6. Deactivate the target.
//

public class ActivateTrigger : MonoBehaviour
{
    public enum Mode
    {
        Trigger,
        Replace,
        Activate,
        Enable,
        Animate,
        Deactivate
    }

    public Object target;

    public GameObject source;

    /// <summary>
    /// Number of accepted activations needed before the action first fires; Reset copies it into
    /// currentTriggerCount.
    /// </summary>
    public int triggerCount = 1;

    /// <summary>
    /// When true the action fires on every accepted activation, not only the one that brings the
    /// countdown to zero.
    /// </summary>
    public bool repeatTrigger = false;

    [Tooltip("Activate when exiting trigger, otherwise activate on entry")]
    public bool onExit = false;

    [Tooltip("Deactivate on exit")]
    public bool deactivateOnExit = false;

    public Mode action = Mode.Activate;

    // Optional filter deciding whether a collider may activate the trigger
    public delegate bool FilterDelegate(Collider other);

    /// <summary>
    /// If this returns false for a collider, Ignore skips that collider; when it is null, every
    /// collider is accepted.
    /// </summary>
    public FilterDelegate filterDelegate;

    public interface IActiveTriggerFilter
    {
        void AssignFilter();
    }
       
    private int currentTriggerCount = 1;

    private bool m_Initialised;

    private void Awake()
    {
        Init();
        Reset();
    }

    private void Init()
    {
        // The flag lets the body run once, so calling Init from both Awake and Ignore calls
        // AssignFilter only once.
        if (!m_Initialised)
        {
            m_Initialised = true;

            var filter = Radical.GetInterface<IActiveTriggerFilter>(gameObject);
            if (filter != null)
            {
                filter.AssignFilter();
            }
        }
    }
        

    public void Reset()
    {
        currentTriggerCount = triggerCount;
    }

    private void DoActivateTrigger()
    {
        // With triggerCount 3 the action fires on the third accepted collider. After that the
        // count goes negative and never equals zero again, so later activations do nothing unless
        // repeatTrigger is set.
        currentTriggerCount--;

        if (currentTriggerCount == 0 || repeatTrigger)
        {
            Object _target = target != null ? target : gameObject;
            Behaviour _targetbehaviour = _target as Behaviour;
            GameObject _targetObj = _target as GameObject;

            // A Behaviour target is resolved to its GameObject, so every mode except Enable acts
            // on the whole object.
            if (_targetbehaviour != null)
            {
                _targetObj = _targetbehaviour.gameObject;
            }

            switch (action)
            {
                case Mode.Trigger:
                    // Calls any DoActivateTrigger method on the target and its children, so
                    // ActivateTrigger components can fire one another in a chain.
                    _targetObj.BroadcastMessage("DoActivateTrigger");
                    break;
                case Mode.Replace:
                    if (source != null)
                    {
                        Instantiate(source, _targetObj.transform.position, _targetObj.transform.rotation);
                        DestroyObject(_targetObj);
                    }
                    break;
                case Mode.Activate:
                    _targetObj.SetActive(true);
                    break;
                case Mode.Enable:
                    if (_targetbehaviour != null)
                    {
                        _targetbehaviour.enabled = true;
                    }
                    break;
                case Mode.Animate:
                    _targetObj.GetComponent<Animation>().Play();
                    break;

                case Mode.Deactivate:
                    _targetObj.SetActive(false);
                    break;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!onExit && !Ignore(other))
        {
            DoActivateTrigger();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (onExit && !Ignore(other))
        {
            DoActivateTrigger();
        }

        // This deactivation happens on every exit, without the filter or the countdown, and only
        // when activation happens on entry.
        if (!onExit && deactivateOnExit)
        {
            Object _target = target != null ? target : gameObject;
            Behaviour _targetbehaviour = _target as Behaviour;
            GameObject _targetObj = _target as GameObject;
            if (_targetbehaviour != null)
            {
                _targetObj = _targetbehaviour.gameObject;
            }
            _targetObj.SetActive(false);
        }
    }

    bool Ignore(Collider other)
    {
        Init();

        return filterDelegate != null && filterDelegate(other) == false;
    }
}
