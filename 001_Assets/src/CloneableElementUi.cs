/*
 * One row of the cloneable list, showing a clone source's name, which agents it is assigned to,
 * and a delete button. The row is rebuilt on enable, on new data and on each list update. The
 * delete button is shown only to a client that is not remote, and only when no agent has this
 * cloneable as its next clone. Deleting asks for confirmation through a modal message box inside a
 * coroutine, then hands the data to the clone manager.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

internal class CloneableElementUi : ListElementUi<CloneableData>
{
    [Tooltip("Displays cloneable name")]
    public Text m_CloneableName;

    [Tooltip("Displays who clone is assigned to")]
    public Text m_AssignedTo;

    [Tooltip("Contains delete button")]
    public PrefabButton m_DeleteButton;

    private CloneableData m_CloneableData;

    private Button DeleteButton => m_DeleteButton.Button;

    public override void OnListItemAwake()
    {
        base.OnListItemAwake();
        // Registered once when the item wakes, so the handler acts on whatever m_CloneableData
        // holds at click time.
        DeleteButton.onClick.AddListener(OnDeleteCloneable);
    }

    private void UpdateDeleteButton()
    {
        DeleteButton.gameObject.SetActive(CanDeleteClonable());
    }

    public override void ListItemUpdate()
    {
        UpdateUi();
        base.ListItemUpdate();
    }

    private bool CanDeleteClonable()
    {
        // Remote clients never get the button, and neither does a row with no data.
        if (SrNetworkManager.RemoteClient || m_CloneableData == null)
        {
            return false;
        }

        // A cloneable still chosen as any agent's next clone cannot be deleted.
        if (AgentAI.GetAgents().Any(agentAi => agentAi.NextCloneableId == m_CloneableData.Id))
        {
            return false;
        }

        return true;
    }

    private void OnDeleteCloneable()
    {
        // Runs as a coroutine on this component, so Unity stops it if the row's object is
        // deactivated while the box is open.
        StartCoroutine(DeleteCloneRoutine());
    }

    private IEnumerator DeleteCloneRoutine()
    {
        // Question the user and wait
        yield return Manager.GetUIManager().DoModalMessageBox(
            TextManager.GetLoc("DELETE_CLONE_SOURCE_TITLE"),
            string.Format(TextManager.GetLoc("DELETE_CLONE_SOURCE_MSG"), CloneManager.GetCloneName(m_CloneableData.IdentityId)),
            InputBoxUi.InputBoxTypes.MbOkcancel
        );

        // If user hit ok answer then perform delete
        if (Manager.GetUIManager().InputOk())
        {
            // m_CloneableData is read after the dialog closes, so the data deleted is whatever the
            // row holds when the user answers.
            Manager.GetCloneManager().DeleteCloneable(m_CloneableData);
        }
    }
    
    public override void SetListElementData(CloneableData cloneableData)
    {
        // A null entry hides the row before UpdateUi also clears its text.
        gameObject.SetActive(cloneableData != null);
        m_CloneableData = cloneableData;
        UpdateUi();
    }

    private void OnEnable()
    {
        UpdateUi();
    }

    private void UpdateUi()
    {
        if (m_CloneableData == null)
        {
            m_CloneableName.text = string.Empty;
            gameObject.SetActive(false);
            m_AssignedTo.text = string.Empty;
        }
        else
        {
            m_CloneableName.text = CloneManager.GetCloneName(m_CloneableData.IdentityId);
            m_AssignedTo.text = GetAssignedToText();
        }

        UpdateDeleteButton();
    }

    private string GetAssignedToText()
    {
        // Joins the class names of every agent whose next clone is this one, colouring the
        // selected agent yellow. For example, two such agents give "A, B", which is then put into
        // the CLONE_ASSIGNED_TO format, while no agents give an empty string.
        var selectedAgentAi = GetSelectedAgentAi();
        string assignedToText = string.Empty;
        foreach (AgentAI agentAi in AgentAI.GetAgents())
        {
            if (agentAi.NextCloneableId == m_CloneableData.Id)
            {
                if (assignedToText.Length > 0)
                {
                    assignedToText += ", ";
                }

                if (selectedAgentAi == agentAi)
                {
                    assignedToText += Utils.ColorText(agentAi.AgentClassName(), Color.yellow);
                }
                else
                {
                    assignedToText += agentAi.AgentClassName();
                }
            }
        }

        return assignedToText == string.Empty ? string.Empty : string.Format(TextManager.GetLoc("CLONE_ASSIGNED_TO"), assignedToText);
    }

    private static AgentAI GetSelectedAgentAi()
    {
        return Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager().GetSelectedAgentAI();
    }

    public override CloneableData GetItemData()
    {
        return m_CloneableData;
    }

}
