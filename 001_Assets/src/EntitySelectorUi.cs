/*
 * Selector element for one AI entity. Assigning the entity forwards it to the portrait, and each
 * click handler passes the entity's selectable to input control with the matching mouse button.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EntitySelectorUi : MonoBehaviour, IAiUiElement
{
    public AiEntityPortraitUi m_AiEntityPortraitUi;

    private AIEntity m_AiEntity;

    public AIEntity AIEntity
    {
        get { return m_AiEntity; }

        set
        {
            if (m_AiEntity != value)
            {
                m_AiEntity = value;
                OnEntityChanged();
            }
        }
    }

    private void OnEntityChanged()
    {
        m_AiEntityPortraitUi.AIEntity = AIEntity;
    }

    public void OnLeftSelect()
    {
        // The handlers dereference AIEntity without a check, so an entity must be assigned before
        // any click arrives.
        Manager.GetInputControl().ClickEntity(PointerEventData.InputButton.Left, AIEntity.Selectable);
    }

    public void OnDoubleLeftClick()
    {
        Manager.GetInputControl().OnDoubleClickEntity(PointerEventData.InputButton.Left, AIEntity.Selectable);
    }

    public void OnMiddleSelect()
    {
        Manager.GetInputControl().ClickEntity(PointerEventData.InputButton.Middle, AIEntity.Selectable);
    }

    public void OnRightSelect()
    {
        Manager.GetInputControl().ClickEntity(PointerEventData.InputButton.Right, AIEntity.Selectable);
    }
}
