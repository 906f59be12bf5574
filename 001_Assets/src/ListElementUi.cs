/*
 * Base class for one list row. Subclasses store and return the row's data. On Awake, unless the
 * row is non-interactable, it sets up a button and then a highlight. The button is a clone of an
 * assigned template, the PrefabButton's button, or the first Button found in children. It gets a
 * click listener and a ToolTip. The highlight prefab is cloned as a hidden first child. The owning
 * list sets ListElementEvents to receive this row's clicks and selections.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class ListElementUi<T> : MonoBehaviour, ISelectHandler
{
    [Tooltip("(PREFAB) Shown when item is in selected state")]
    public GameObject m_Highlight;
    [Tooltip("Obsolete: Use PrefabButton instead.")]
    public UnityEngine.UI.Button m_Button;
    [Tooltip("Set to true for non interactable list items, each list item is static and can't be selected")]
    public bool m_NonInteractableListItems = false;
    [Tooltip("Specify list item button, (replaces Button)")]
    public PrefabButton m_PrefabButton;

    protected IListElementEvents<T> m_ListElementEvents;
    /// <summary>
    /// A second, always-visible copy of the highlight that becomes the button's target graphic, so
    /// the button's colour changes show on it.
    /// </summary>
    protected GameObject m_ButtonHighlight;

    public abstract void SetListElementData(T listElementData);

    public abstract T GetItemData();

    public IListElementEvents<T> ListElementEvents
    {
        get { return m_ListElementEvents; }
        set { m_ListElementEvents = value; }
    }

    public UnityEngine.UI.Selectable Selectable
    {
        get
        {
            // Null when the row is non-interactable or no button was found, which is why callers
            // check it before setting navigation.
            return m_Button;
        }
    }

    public RectTransform RectTransform
    {
        get
        {
            return GetComponent<RectTransform>();
        }
    }

    public virtual void OnListItemAwake()
    {
        if (!m_NonInteractableListItems)
        {
            ConstructButton();
            ConstructHighlight();
        }
    }

    public virtual void ListItemUpdate()
    { 
    }

    public void SetSelected(bool selected)
    {
        // After ConstructHighlight, this toggles the cloned instance, not the prefab.
        if (m_Highlight != null)
        {
            m_Highlight.SetActive(selected);
        }
    }

    protected void EnableSelectionButton(bool buttonEnabled)
    {
        if (m_Button != null)
        {
            // A target graphic on a separate object, such as the button highlight sibling, would
            // otherwise stay visible when the button is hidden.
            if (m_Button.targetGraphic != null && m_Button.targetGraphic.gameObject != m_Button.gameObject)
            {
                m_Button.targetGraphic.gameObject.SetActive(buttonEnabled);
            }
            m_Button.gameObject.SetActive(buttonEnabled);
        }
    }

    public virtual void OnClick()
    {
        // Audio
        Manager.GetAudioManager().Play(Manager.GetAudioManager().m_SelectMenuListItem);

        if (m_ListElementEvents != null)
        {
            m_ListElementEvents.OnItemClicked(this);
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Acts only when the event system reports this row's own GameObject as the selected
        // object.
        if (eventData.selectedObject == gameObject && m_ListElementEvents != null)
        {
            m_ListElementEvents.OnItemSelected(this);
        }
    }

    void Awake()
    {
        // do this in the awake/start that the final class is doing the construction not the base
        OnListItemAwake();
    }

    /// <summary>
    /// Runs after ConstructButton so m_Button is already known. The prefab reference is replaced by
    /// its clone, kept hidden until SetSelected(true). Each copy is moved to first sibling, so both
    /// draw behind the row's other children, and the button highlight ends up before the selection
    /// highlight.
    /// </summary>
    void ConstructHighlight()
    {
        if (m_Highlight != null)
        {
            m_Highlight = UnityEngine.Object.Instantiate<GameObject>(m_Highlight);

            if (m_Highlight == null)
            {
                Debug.LogError("Failed to instantiate list item highlight");
                return;
            }
            m_Highlight.gameObject.SetActive(false);

            m_Highlight.transform.SetParent(transform, false);

            m_Highlight.transform.SetAsFirstSibling();

            var highlightGraphic = m_Highlight.GetComponent<Graphic>();
            if (highlightGraphic != null && m_Button != null)
            {
                // if the highlight gameObject has a graphic we instantiate a 
                // secondary highlight for the button itself so you see color 
                // change for button on item selection change; with no button
                // there is nothing to tint, so no secondary highlight
                m_ButtonHighlight = UnityEngine.Object.Instantiate<GameObject>(m_Highlight);
                if (m_ButtonHighlight != null)
                {
                    m_ButtonHighlight.SetActive(true);

                    m_ButtonHighlight.transform.SetParent(transform, false);

                    m_ButtonHighlight.transform.SetAsFirstSibling();

                    m_Button.targetGraphic = m_ButtonHighlight.GetComponent<Graphic>(true);
                }
            }
        }
    }

    /// <summary>
    /// The button source is chosen in order: a clone of the assigned m_Button, else the
    /// PrefabButton's button, else the first Button found in children. If none is found, the row
    /// gets no click listener or tooltip.
    /// </summary>
    void ConstructButton()
    {
        if (m_Button == null)
        {
            // added this branch to support prefab button
            if (m_PrefabButton)
            {
                m_Button = m_PrefabButton.Button;
            }
            else
            {
                m_Button = GetComponentInChildren<Button>();
            }
        }
        else
        {
            m_Button = UnityEngine.Object.Instantiate<Button>(m_Button);
            if (m_Button != null)
            {
                // worldPositionStays is false, so the clone keeps its template's local layout
                // under the row.
                m_Button.transform.SetParent(transform, false);
            }
        }

        if (m_Button == null)
        {
            return;
        }

        m_Button.onClick.AddListener(OnClick);

        var tooltip = m_Button.gameObject.AddComponent<ToolTip>();
        // The tooltip queries the row's GameObject, not the button's.
        tooltip.QueryObject = gameObject;
    }
}
