/*
 * Keeps a row of selector elements in step with the world's hijacked entities each frame, and
 * offers a select-all action for the locally controlled hijacked entities. Slots are matched to
 * entities by index, unused slots are hidden, and the select-all button appears when the world
 * lists more than one hijacked entity.
 */
using System.Linq;
using UnityEngine;

public class HijackedEntitySelectorsUi : MonoBehaviour
{
    public GameObject m_SelectAllHijackedButton;
    private AiParentUiElement[] m_EntitySelectorUis;

    private void Start()
    {
        // Reversed, so the first hijacked entity goes to the last selector child in hierarchy
        // order.
        m_EntitySelectorUis = GetComponentsInChildren<AiParentUiElement>(true).Reverse().ToArray();
    }

    public void OnSelectAll()
    {
        SelectAllHijacked();
    }

    private static void SelectAllHijacked()
    {
        var controllableEntities = Manager.GetAIWorld().GetLocalControlledHijackedEntities();
        // Clearing first means any earlier selection outside this set ends up deselected.
        Manager.GetInputControl().ClearSelection();

        foreach (AIEntity localControlledHijackedEntity in controllableEntities)
        {
            Manager.GetInputControl().Select(localControlledHijackedEntity.m_UID.GetID(), true);
        }
    }

    public void OnDoubleCickSelectAll()
    {
        SelectAllHijacked();
        Manager.GetInputControl().Camera_follow_selected();
    }

    private void Update()
    {
        var hijackedEntities = Manager.GetAIWorld().GetHijackedEntities();

        int holdshijackedCount = 0;
        // The index advances for every hijacked entity, so slot i follows entity i. A slot whose
        // entity is not controllable keeps its previous state, and entities beyond the slot count
        // get no slot. Example: 3 entities and 5 slots leave slots 3 and 4 hidden.
        for (; holdshijackedCount < hijackedEntities.Count; holdshijackedCount++)
        {
            AIEntity hijackedEntity = hijackedEntities[holdshijackedCount];
            if (hijackedEntity.m_IsControllable)
            {
                if (holdshijackedCount < m_EntitySelectorUis.Length)
                {
                    m_EntitySelectorUis[holdshijackedCount].AIEntity = hijackedEntity;
                    m_EntitySelectorUis[holdshijackedCount].gameObject.SetActive(true);
                }
            }
        }

        for (int hijackSelectorsToDisable = holdshijackedCount;
            hijackSelectorsToDisable < m_EntitySelectorUis.Length;
            hijackSelectorsToDisable++)
        {
            m_EntitySelectorUis[hijackSelectorsToDisable].gameObject.SetActive(false);
        }

        m_SelectAllHijackedButton.gameObject.SetActive(holdshijackedCount>1);
    }
}
