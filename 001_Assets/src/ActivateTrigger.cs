using System;
using UnityEngine;

/// <summary>
/// Fires an action on a target when a collider enters or exits, limited by a use count unless
/// repeat is set, and restores the target on a save reset.
/// </summary>
public class ActivateTrigger : MonoBehaviour
{
    /// Enumeration representing the valid modes for the ActiveTrigger actions.
    public enum Mode
    {
        Trigger = 0,
        Replace = 1,
        Activate = 2,
        Enable = 3,
        Animate = 4,
        Deactivate = 5,
    }

    public Mode action = Mode.Activate;         // The action accomplished by this trigger.
    public UnityEngine.Object target;           // The game object to affect. If none, the trigger works on this game object
    public GameObject source;                   // The source GameObject that is handling the reactivate. Will be disabled during this time
    public int triggerCount=1;                  // The remaining number of times this trigger can be used
    public bool repeatTrigger = false;           // Whether or not this trigger fires every time, regardless of the count
    [Tooltip("Activate when exiting trigger, otherwise activate on entry")]
    public bool onExit = false;                 // If true, parameter is activated on exit otherwise it is on enter
    [Tooltip("Deactivate on exit")]
    public bool deactivateOnExit = false;		//if true, the game object is deactivated on exit of trigger
		
    /// <summary>
    /// Set from triggerCount only on reset; before the first reset it starts at 1 whatever
    /// triggerCount is.
    /// </summary>
    private int currentTriggerCount = 1;        // Current number of times this trigger has been instantiated

	private bool m_Initialised = false;
    public FilterDelegate filterDelegate = null;
    protected GameObject m_ReplacementObjectInstance = null;
    protected bool m_TargetWasActive = false;
    protected bool m_TargetGameObjectWasActive = false;

    public interface IActiveTriggerFilter
    {
        void AssignFilter();
    }

    void Awake()
    {
        SaveGame.OnReset += OnReset;
        // Captures the target's starting active state so RestoreTargetState can return to it on
        // reset.
        SaveTargetState();
        Init();
    }

    void SaveTargetState()
    {
        m_TargetWasActive = TargetActive;
        m_TargetGameObjectWasActive = TargetGameObject != null && TargetGameObject.activeSelf;
    }

    /// <summary>
    /// A Behaviour target reports its enabled flag; otherwise the GameObject's own active flag is
    /// used.
    /// </summary>
    protected bool TargetActive
    {
        get
        {
            if (TargetBehaviour != null)
            {
                return TargetBehaviour.enabled;
            }
            else if (TargetGameObject != null)
            {
                return TargetGameObject.activeSelf;
            }
            return false;
        }
    }

    protected Behaviour TargetBehaviour
    {
        get
        {
            return target as Behaviour;
        }
    }

    /// <summary>
    /// A null target falls back to this GameObject. A target that is neither a Behaviour nor a
    /// GameObject logs an error and yields null.
    /// </summary>
    protected GameObject TargetGameObject
    {
        get
        {
            if(target==null)
                return gameObject;
            if(TargetBehaviour!=null)
                return TargetBehaviour.gameObject;
            GameObject go = target as GameObject;
            if (go != null)
                return go;
            Debug.LogError("Unrecognised type for ActivateTrigger target "+target);
            return null;
        }
    }

    /// <summary>
    /// Runs once. Also called lazily from Ignore in case a trigger event arrives before Awake has
    /// set up the filter.
    /// </summary>
    void Init()
    {
		if (!m_Initialised)
		{
			m_Initialised = true;
			IActiveTriggerFilter filterInterface = Radical.GetInterface<IActiveTriggerFilter>(gameObject);
			if (filterInterface != null)
			{
				filterInterface.AssignFilter();
			}
		}
    }

    void DoActivateTrigger()
    {
        // decrease the current trigger count by one
        currentTriggerCount--;

        // If the current trigger count is zero...
        if ((currentTriggerCount == 0) || repeatTrigger)
        {
            GameObject _TargetGameObject = TargetGameObject;
            switch (action)
            {
                case Mode.Trigger:
                    // Trigger mode forwards activation to every DoActivateTrigger on the target
                    // and its children.
                    _TargetGameObject.BroadcastMessage("DoActivateTrigger");
                    break;

                case Mode.Replace:
                    if (source != null)
                    {
                        // replace the target game object with the replaced game object
                        m_ReplacementObjectInstance = Instantiate(source, _TargetGameObject.transform.position, _TargetGameObject.transform.rotation) as GameObject;
                        // Keeps world position while reparenting. The replacement is destroyed
                        // again on reset.
                        m_ReplacementObjectInstance.transform.SetParent(_TargetGameObject.transform.parent, true); // so we dont get deleted when the target goes away.

                        DeactivateTargetGameObject(_TargetGameObject);
                    }
                    break;

                case Mode.Activate:
                    _TargetGameObject.SetActive(true);
                    break;

                case Mode.Enable:
                    if (TargetBehaviour != null)
                    {
                        DeactivateTargetBehaviour();
                    }
                    break;

                case Mode.Animate:
                    // Assumes the target carries an Animation component.
                    _TargetGameObject.GetComponent<Animation>().Play();
                    break;

                case Mode.Deactivate:
                    DeactivateTargetGameObject(_TargetGameObject);
                    break;
            }
        }
    }

    private void DeactivateTargetBehaviour()
    {
        TargetBehaviour.enabled = true;
    }

    private void DeactivateTargetGameObject(GameObject targetGameObject)
    {
        targetGameObject.SetActive(false);
    }

    void OnTriggerEnter(Collider other)
    {
        if (!onExit)
        {
            if (!Ignore(other))
            {
                DoActivateTrigger();
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (onExit)
        {
            if (!Ignore(other))
            {
                DoActivateTrigger();
            }
        }

        // Deactivate-on-exit only applies to enter-mode triggers, and is not gated by the filter
        // or the count.
        if (!onExit && deactivateOnExit)
        {
            if (TargetGameObject != null)
            {
                TargetGameObject.SetActive(false);
            }
        }

    }

    /// <summary>
    /// A collider is ignored only when a filter is set and rejects it; with no filter every
    /// collider counts.
    /// </summary>
    bool Ignore(Collider other)
    {
        Init();
        return filterDelegate != null && !filterDelegate(other);
    }


    /// <summary>
    /// On pass 0: restore the target, refill the count, and remove any spawned replacement.
    /// </summary>
    public void OnReset(int pass, bool lastPass)
    {
        if (pass == 0)
        {
            RestoreTargetState();
            ResetTriggerCount();
            DestroyReplacementObject();
        }
    }

    void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;
    }

    void ResetTriggerCount()
    {
        currentTriggerCount = triggerCount;
    }

    void DestroyReplacementObject()
    {
        if (m_ReplacementObjectInstance != null)
        {
            Manager.Destroy(m_ReplacementObjectInstance);
            m_ReplacementObjectInstance = null;
        }
    }

    void RestoreTargetState()
    {
        // For a Behaviour target both the component and its GameObject are set to their own saved states.
        if (TargetBehaviour != null)
        {
            TargetBehaviour.enabled = m_TargetWasActive;
        }
        if (TargetGameObject != null)
        {
            TargetGameObject.SetActive(m_TargetGameObjectWasActive);
        }
    }
}
