/*
 * Activates this object's children once the global progression value reaches m_Progression. It
 * checks at once and again on every OnProgressionChanged event, and unsubscribes after the first
 * success.
 */
using UnityEngine;

[System.Serializable]
public class QWaitForProgression : QBase, IQ_Destructable
{
    /// <summary>
    /// The threshold is inclusive, so with 0.5 a progression of exactly 0.5 already succeeds.
    /// </summary>
    [Range( 0.0f, 1.0f )]
    public float m_Progression = 0.0f;

    ///////////////////////////////////////////////////////////////////////////
    //	Constructor
    //
    public QWaitForProgression()
    {
    }

    ///////////////////////////////////////////////////////////////////////////
    //	ReactivateOnLoad (returns)	
    //  Allow this to be enabled when loaded.
    //
    protected override bool ReactivateOnLoad()
    {
        return gameObject.activeInHierarchy;
    }

    protected override void PerformAction()
    {
        base.PerformAction();

        // While a save is loading, a threshold that is already met returns early, so nothing is
        // subscribed and the children are not enabled here.
        if (Manager.ptr.IsLoading())
            if (ProgressionManager.progression >= m_Progression)
                return;

        ProgressionManager.Get().OnProgressionChanged += OnProgressionChanged;
        // This direct call covers a threshold that is met before any change event fires.
        OnProgressionChanged();
    }

    private void OnProgressionChanged()
    {
        if (ProgressionManager.progression >= m_Progression)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }
            Destructor();
        }
    }

    public void Destructor()
    {
        if (Manager.GetProgressionManager() != null)
            Manager.GetProgressionManager().OnProgressionChanged -= OnProgressionChanged;
    }
}
