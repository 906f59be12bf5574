using UnityEngine;

/// <summary>
/// Activates its children once the researcher count is above zero.
/// </summary>
[System.Serializable]
public class QWaitForResearcher : QBase, IQ_Destructable
{
    ///////////////////////////////////////////////////////////////////////////
    //	Constructor
    //
    public QWaitForResearcher()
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

        // If a load is in progress, the check waits for SaveGame.OnLoadComplete so it uses loaded
        // data.
        ProgressionManager.Get().OnResourcesChanged += OnResourcesChanged;
        // in the case tutorial quest are run, they can have this turned on before the info arrives, so re-do it once data is loaded.
        if (!Manager.ptr.IsLoading())
            OnResourcesChanged();
        else SaveGame.OnLoadComplete += OnLoadGameComplete;
    }

    private void OnLoadGameComplete()
    {
        OnResourcesChanged();
        SaveGame.OnLoadComplete -= OnLoadGameComplete;
    }

    private void OnResourcesChanged()
    {
        if (ProgressionManager.Get().GetResearcherCount() > 0)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }
            // Removes both the load and resources handlers so the children are activated only
            // once.
            Destructor();
        }
    }

    public void Destructor()
    {
        SaveGame.OnLoadComplete -= OnLoadGameComplete;
        if (Manager.GetProgressionManager() != null)
            Manager.GetProgressionManager().OnResourcesChanged -= OnResourcesChanged;
    }
}
