/*
 * Waits until the progression data element with ID m_ProgressionDataID has been awarded. It then
 * activates this object's children and every transform in m_ActivateObjects. PerformAction
 * subscribes to OnProgressDataChanged and, when no load is running, checks at once. During a load
 * the handler returns early, so events fired then are ignored. After the first success the handler
 * unsubscribes itself.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class QWaitForProgressionData : QBase, IQ_Destructable
{
    [HideInInspector]
    public int m_ProgressionDataID = -1;
    [Header( "Will also activate imediate children objects." )]
    public List<Transform> m_ActivateObjects = new List<Transform>();

    ///////////////////////////////////////////////////////////////////////////
    //	Constructor
    //
    public QWaitForProgressionData()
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

        ProgressionManager.Get().OnProgressDataChanged += OnProgressDataChanged;
        if (!Manager.ptr.IsLoading())
            OnProgressDataChanged( m_ProgressionDataID );
    }

    /// <summary>
    /// The id argument is not compared. Every change event re-checks m_ProgressionDataID, so an
    /// award of any element triggers a check of this one.
    /// </summary>
    private void OnProgressDataChanged(int id)
    {
        // delay this until load is complete
        if (Manager.ptr.IsLoading())
            return;

        if (ProgressionManager.Get().HasProgressionDataElementBeenAwarded(m_ProgressionDataID))
        {
            foreach (Transform child in transform)
            {
                if (child != null)
                    child.gameObject.SetActive(true);
            }
            foreach( Transform obj in m_ActivateObjects)
            {
                if (obj != null)
                    obj.gameObject.SetActive(true);
                else Debug.LogError("QWaitForProgressionData:  m_ActivateObjects is null");
            }
            ProgressionManager.Get().OnProgressDataChanged -= OnProgressDataChanged;
        }
    }

    public void Destructor()
    {
        ProgressionManager.Get().OnProgressDataChanged -= OnProgressDataChanged;
    }
}
