/*
 * Calls Logic every frame on each ILogicUpdater found on this GameObject; the list is built once
 * in Start, so ones added later are not called.
 */
using System.Collections.Generic;
using UnityEngine;

public class LogicUpdater : MonoBehaviour
{
    public interface ILogicUpdater
    {
        void Logic();
    }

    private List<ILogicUpdater> m_LogicUpdaters = new List<ILogicUpdater>();

    // Use this for initialization
    private void Start()
    {
        m_LogicUpdaters = Radical.GetInterfaces<ILogicUpdater>(gameObject);
    }

    // Update is called once per frame
    private void Update ()
	{
	    foreach (var logicUpdater in m_LogicUpdaters)
	    {
	        logicUpdater.Logic();
	    }
	}
}
