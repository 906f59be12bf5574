/*
 * Posts a localized event pop-up message for a quest action and chooses what clicking it does.
 * PerformAction, on non-remote peers, sends an RPC carrying this action's ID. DoBroadcastMessage
 * builds the pop-up from links resolved once by Init.
 */
using UnityEngine;
using System;

[Serializable]
public class QBroadcastMessage : QBase
{
    public string m_Message;
    [Header("Will Search up to find quest if not assigned")]
    public QuestElement m_LinkToQuest;
    public bool m_CenterCameraOnTarget;

    [Header("Will search up if not set")] 
    public Transform m_AIEntityOwner;
    private IQ_GetAIEntity m_AIEntityOwnerInterface;

    protected bool m_Initialized;

    void Awake()
    {
        Init();
    }

    private void Init()
    {
		// Init runs from both Awake and DoBroadcastMessage, so this guard keeps the searches to a
		// single pass.
		if(m_Initialized)
		{
			return;
		}

		m_Initialized = true;

		if(m_LinkToQuest == null)
		{
			// Walks up from the parent and stops at the first QuestElement found.
			for(Transform t = transform.parent; t != null && m_LinkToQuest == null; t = t.parent)
			{
				m_LinkToQuest = t.GetComponent<QuestElement>();
			}
		}

		Transform parent = transform.parent;

		// An assigned owner replaces the parent as the starting point of the AI search.
		if(m_AIEntityOwner != null)
		{
			parent = m_AIEntityOwner;
		}

		// Stops once an AI interface is found, at the top of the hierarchy, or on reaching a
		// QuestElement, which is not checked itself.
		while(m_AIEntityOwnerInterface == null && parent != null)
		{
			if(parent.GetComponent<QuestElement>() != null)
			{
				parent = null; // dont search further up than the quest element
			}
			else
			{
				m_AIEntityOwnerInterface = parent.gameObject.GetInterface<IQ_GetAIEntity>();
				parent = parent.parent;
			}
		}
    }

    protected override void PerformAction()
    {
      base.PerformAction();
      if (!SrNetworkManager.RemoteClient)
      {
        NetworkEventPopupManager.Get().CallRpcQuestBroadcastMessageEvent(m_ID);
      }
    }

    private void ShowQuestElement()
    {
        Manager.GetUIManager().ShowQuest(m_LinkToQuest);
    }

    private void FocusOnTarget()
    {
        if(m_AIEntityOwnerInterface != null)
        {
            AIEntity aiWatching = m_AIEntityOwnerInterface.GetAIEntity();
            if(aiWatching != null)
            {
				Manager.GetCamera().RemoveFollow();
                Manager.GetCamera().Follow(aiWatching.transform);
            }
        }
    }

    private string TranslateMessage()
    {
        string message = TextManager.GetLoc(m_Message);
        // For this one key the title of the parent quest is appended after " : ".
        if(m_Message == "Q_GEN_NEW_DOSSIER_AVAILABLE_01")	// Bit of a HACK to add the title of the relevant dossier onto the message.
        {
            message = message + " : " + QuestElement.FindParentQuestElement(transform).GetTitle();
        }

        if(m_AIEntityOwnerInterface != null)
        {
            // The AI owner gets the last pass over the text, after the dossier title is added.
            message = m_AIEntityOwnerInterface.FilterDescription(message);
        }
        return message;
    }

	public void DoBroadcastMessage()
	{
		Init();

        // Precedence: a visible linked quest opens that quest on click; otherwise the camera can
        // follow the AI target; otherwise the message has no click action.
        if(m_LinkToQuest != null && !m_LinkToQuest.m_Hidden)
		{
			Manager.GetUIManager().GetEventPopUpUi().AddActionMessage(TranslateMessage(), ShowQuestElement);
		}
		else if(m_CenterCameraOnTarget)
		{
			Manager.GetUIManager().GetEventPopUpUi().AddActionMessage(TranslateMessage(), FocusOnTarget);
		}
        else
		{
			Manager.GetUIManager().GetEventPopUpUi().AddActionMessage(TranslateMessage());
        }
    }

}
