using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class QDataTerminalAccessed : QBase, IQ_Destructable, QRemovePings.IQ_GetPing
{
	/// <summary>
	/// Saved state carries the ping flag, so a ping removed before saving stays removed after
	/// loading.
	/// </summary>
	public class SaveQDataTerminalAccessed : QSave
	{
		public bool m_AddToPingList = true;

		public SaveQDataTerminalAccessed(){}
		public SaveQDataTerminalAccessed(QBase q) : base(q) 
		{
			QDataTerminalAccessed iQ = (QDataTerminalAccessed)q;
			m_AddToPingList = iQ.m_AddToPingList;
		}
	}

	[Header("Will search up to find a location if none are assigned. (will stop at the top of quest)")]
	public List<QSelectLocation> 	m_Locations = new List<QSelectLocation>();
	public bool						m_AddToPingList = true;

	private InformationTerminal m_Terminal;

	public override QSave ToSave()
	{
		return new SaveQDataTerminalAccessed(this);
	}

	public override void FromSave(QSave qsave)
	{
		base.FromSave(qsave);

		// Other save types are accepted; they restore only the base state and keep the current
		// ping flag.
		if (qsave is SaveQDataTerminalAccessed)
		{
			SaveQDataTerminalAccessed iQSaved = (SaveQDataTerminalAccessed)qsave;
			m_AddToPingList = iQSaved.m_AddToPingList;
		}
	}

	// Awake is called when the script instance is being loaded. (even disabled objects not in hierarchy)
	public void Awake()
	{
		if (m_Locations.Count > 1)
		{
			Debug.LogError("There should only ever be one location assigned to a terminal being accessed... this should be changed to a single ref if this is all good.");
		}
	}

	// if we are turned off make sure to stop otherwise we will reactivate
	protected override bool ReactivateOnLoad()
	{
		// A step that is inactive in the hierarchy is not reactivated on load, so it does not
		// resubscribe to its terminal.
		return gameObject.activeInHierarchy;
	}

	// called when you need to clear up
	public void Destructor()
	{
		Stop();
	}

	protected override void PerformAction()
	{
		base.PerformAction();
		// Unsubscribes from any previous terminal first, so running again never leaves two
		// handlers attached.
		Stop();

		// if there are no locations assigned, search to the top of the quest to find first one and add it
		if (m_Locations.Count == 0)
		{
			// The search stops at the first parent with a location, and that location is kept for
			// later runs.
			Transform iTransform = this.transform.parent;
			QSelectLocation iQSelLoc = null;
			while (iQSelLoc == null && iTransform != null)
			{
				iQSelLoc = iTransform.GetComponent<QSelectLocation>();
				iTransform = iTransform.parent;
			}
			
			if (iQSelLoc != null)
				m_Locations.Add(iQSelLoc);
		}

		// Only the first location that resolves supplies a terminal; the rest are ignored.
		foreach (QSelectLocation iLocation in m_Locations)
		{
			Location l = iLocation.GetLocation();
			if (l != null)
			{
				AssignTerminal(l.m_DataTerminal);
				break;
			}
		}

		Manager.GetQuestManager().UpdateNetworkedQuestBit(this, true);
	}

	public void AssignTerminal(InformationTerminal t)
	{
		m_Terminal = t;

		if (m_Terminal == null)
		{
			Debug.LogWarning("No terminals have been found for quest: " + name, transform);
			return;
		}

		// Paired with the removal in Stop; the same handler must be removed there before a new
		// terminal is assigned.
		m_Terminal.OnTerminalUsed	+= OnTerminalUsed;

		// update pings because if the terminal has changed it needs to add it
		QuestElement iQuestElement = QuestElement.FindParentQuestElement(transform);
		// Throws if no quest element is found above this step.
		iQuestElement.UpdatePings();
	}

	public void OnTerminalUsed(InformationTerminal iTerminal)
	{
		// Unsubscribing first makes the terminal trigger this step only once.
		Stop();
		
		// Child steps are activated only offline or on the server.
		if (Manager.GetNetworkManager().IsMultiplayerActive() == false || Manager.GetNetworkManager().IsServerActive())
		{
			foreach (Transform iTransform in transform)
				iTransform.gameObject.SetActive(true);
		}
	}

	void Stop()
	{
		if (m_Terminal != null)
			m_Terminal.OnTerminalUsed	-= OnTerminalUsed;
	}

	//==================================================================
	// IQ_GetPing
	//==================================================================
	public Transform GetPing()
	{
		// Null means no ping, either because pings were removed or because no terminal was found.
		if (m_AddToPingList && m_Terminal != null)
			return m_Terminal.transform;

		return null;
	}

	public void AddPings()
	{
		m_AddToPingList = true;
		// Syncs the flag change to other players.
		UpdateNetworkedQuestBit();
	}
	
	public void RemovePings()
	{
		m_AddToPingList = false;
		UpdateNetworkedQuestBit();
	}

	//==================================================================
	// GetTerminalRef
	//==================================================================
	public InformationTerminal GetTerminalRef() { return m_Terminal; }
}
