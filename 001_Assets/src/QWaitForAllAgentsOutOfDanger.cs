/*
 * Every three seconds, checks whether at least four agents exist and none of them reports being in
 * danger. Once that holds, it activates this object's children and deactivates the object itself.
 * PerformAction starts this polling coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class QWaitForAllAgentsOutOfDanger : QBase
{
    ///////////////////////////////////////////////////////////////////////////
    //	Constructor
    //
    public QWaitForAllAgentsOutOfDanger()
    {
    }

    protected override void PerformAction()
    {
        base.PerformAction();

        StartCoroutine(CheckForAllAgentsOutOfDanger());
    }

    ///////////////////////////////////////////////////////////////////////////
    //	AllAgentsOutOfDanger
    //
    private void AllAgentsOutOfDanger()
    {
        foreach (Transform child in transform)
        {
            if (child != null)
                child.gameObject.SetActive(true);
        }

        gameObject.SetActive(false);
    }

    ///////////////////////////////////////////////////////////////////////////
    //	CheckForAllAgentsOutOfDanger	
    //
    private IEnumerator CheckForAllAgentsOutOfDanger()
    {
        bool done = false;
        while (!done && gameObject.activeInHierarchy)
        {
            yield return new WaitForSeconds(3.0f);
            List<AgentAI> agents = AgentAI.GetAgents();
            // With fewer than four agents the pass is skipped and the wait goes on, even if none
            // of them is in danger.
            if (agents.Count >= 4)
            {
                bool anyInDanger = false;
                foreach (AgentAI a in agents)
                {
                    if (a.IsInDanger)
                        anyInDanger = true;
                }

                if (!anyInDanger)
                {
                    done = true;
                }
            }
        }
        // Unlike the distance wait, this step also switches this object off after enabling its
        // children.
        AllAgentsOutOfDanger();
    }
}
