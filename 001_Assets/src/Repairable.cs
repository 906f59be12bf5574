using UnityEngine;

/// <summary>
/// Requests a timed repair after death and persists the remaining time across saves.
/// </summary>
public class Repairable : MonoBehaviour, ILoadSave
{
    // How long it takes to repair.
    float m_WaitTime = 3600;

    public class SaveRepairable : SaveComponentBase
    {
        public float m_RepairTimeRemaining;
    }

    // Initialize any members using the Save data.
    // This can happen after a Start or even after a load... be careful.
    //
    public void FromSave(SaveComponentBase _parent)
    {
        SaveRepairable saveData = (SaveRepairable)_parent;
        
        RepairDroneManager.Get().RequestRepair(this, saveData.m_RepairTimeRemaining);
    }

    // Construct a new component from a saved state.
    //
    public SaveComponentBase CreateSave()
    {
        SaveRepairable ret = new SaveRepairable();
        ret.m_RepairTimeRemaining = RepairDroneManager.Get().GetRemainingTime(this);
        return ret;
    }
    
    public void Death()
    {
        float waitT;
        if (DebugOptions.Get().m_FastRepairs)
        {
            waitT = 5.0f;
        }
        else
        {
            waitT = m_WaitTime;
        }
        RepairDroneManager.Get().RequestRepair(this, waitT);
    }

    public void Repair()
    {
        // Repair is requested with a delay, so the component may already be destroyed by the time
        // it runs.
        if (this == null || gameObject == null || transform == null)
        {
            return;
        }

        Health health = GetComponent<Health>();
        if (health == null)
        {
            return;
        }
        // Only revives an object below full health.
        if (health.GetHealthPercentage(true) < 1.0f)
        {
            health.Revive(false);
        }
    }
};
