/*
 * Polls the item manager until it reports any prototype, then activates this object's children and
 * deactivates this object. PerformAction starts the coroutine. The coroutine checks before it
 * waits, so the first check happens in the frame the action runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class QWaitForPrototype : QBase
{
    ///////////////////////////////////////////////////////////////////////////
    //	Constructor
    //
    public QWaitForPrototype()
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

        StartCoroutine(CheckForPrototypes());
    }

    ///////////////////////////////////////////////////////////////////////////
    //	PrototypesFound
    //
    private void PrototypesFound()
    {
        foreach (Transform child in transform)
        {
            if (child != null)
                child.gameObject.SetActive(true);
        }

        gameObject.SetActive(false);
    }

    ///////////////////////////////////////////////////////////////////////////
    //	CheckForPrototypes
    //
    private IEnumerator CheckForPrototypes()
    {
        bool done = false;
        while (!done && gameObject.activeInHierarchy)
        {
            if (Manager.GetItemManager().HasAnyPrototypes())
            {
                done = true;
            }

            // The three-second wait also runs on the pass that sets done, so success is reported
            // three seconds after prototypes are first seen.
            yield return new WaitForSeconds(3.0f);
        }

        PrototypesFound();
    }
}
