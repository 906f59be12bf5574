/*
 * Routes pointer clicks on a UI element to separate single- and double-click events for the left,
 * middle and right buttons, and forwards pointer enter and exit as C# events. A click on a button
 * with no pending time stamp fires that button's single-click event and records the unscaled time.
 * A second click before Update clears that stamp fires the double-click events and resets the
 * stamp, so a double click always fires a single click first. IDoubleClickHandler components
 * collected in Start also receive each double click.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ButtonLR : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public Button.ButtonClickedEvent m_LeftClickEvent;
    public Button.ButtonClickedEvent m_MiddleClickEvent;
    public Button.ButtonClickedEvent m_RightClickEvent;

    public Button.ButtonClickedEvent m_LeftDoubleClickEvent;
    public Button.ButtonClickedEvent m_MiddleDoubleClickEvent;
    public Button.ButtonClickedEvent m_RightDoubleClickEvent;

    public float m_DoubleClickSpeed = 0.3f;
    protected IDoubleClickHandler[] m_IDoubleClickHandler;
    /// <summary>
    /// One time stamp per mouse button, indexed by the InputButton value (Left 0, Right 1, Middle
    /// 2); 0 means no click is pending.
    /// </summary>
    protected float[] m_ClickTime = new float[3];

    public event Action<PointerEventData> OnMouseEnter;
    public event Action<PointerEventData> OnMouseExit;

    public Button.ButtonClickedEvent LeftClickEvent
    {
        get { return m_LeftClickEvent; }

        set { m_LeftClickEvent = value; }
    }

    public Button.ButtonClickedEvent MiddleClickEvent
    {
        get { return m_MiddleClickEvent; }

        set { m_MiddleClickEvent = value; }
    }

    public Button.ButtonClickedEvent RightClickEvent
    {
        get { return m_RightClickEvent; }

        set { m_RightClickEvent = value; }
    }

    static int ButtonIndex(PointerEventData.InputButton button)
    {
        return (int) button;
    }

    public PointerEventData.InputButton ButtonFromIndex(int buttonIndex)
    {
        return (PointerEventData.InputButton) buttonIndex;
    }

    public void OnSingleClick(PointerEventData.InputButton button)
    {
        switch (button)
        {
            case PointerEventData.InputButton.Left:
                m_LeftClickEvent.Invoke();
                break;
            case PointerEventData.InputButton.Middle:
                m_MiddleClickEvent.Invoke();
                break;

            case PointerEventData.InputButton.Right:
                m_RightClickEvent.Invoke();
                break;
        }
    }

    void OnDoubleClick(PointerEventData.InputButton button)
    {
        switch (button)
        {
            case PointerEventData.InputButton.Left:
                m_LeftDoubleClickEvent.Invoke();
                break;
            case PointerEventData.InputButton.Middle:
                m_MiddleDoubleClickEvent.Invoke();
                break;

            case PointerEventData.InputButton.Right:
                m_RightDoubleClickEvent.Invoke();
                break;
        }

        foreach (var doubleClickHandler in m_IDoubleClickHandler)
        {
            doubleClickHandler.OnDoubleClick(button);
        }
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {

        var i = ButtonIndex(eventData.button);
        // Example with m_DoubleClickSpeed 0.3: a click at 10.0 s stores 10.0; a click at 10.2 s
        // finds it set and counts as a double click, while at 10.35 s Update has already cleared
        // it and the click counts as a single click again.
        if (m_ClickTime[i] > 0f)
        {
            OnDoubleClick(eventData.button);
            m_ClickTime[i] = 0f;
        }
        else
        {
            m_ClickTime[i] = Time.unscaledTime;
            OnSingleClick(eventData.button);
        }
    }

    void Update()
    {
        for (int i = 0; i < m_ClickTime.Length; i++)
        {
            // Unscaled time keeps the double-click window independent of the time scale, so it
            // still works while the game is paused.
            if (m_ClickTime[i] > 0 && Time.unscaledTime - m_ClickTime[i] > m_DoubleClickSpeed)
            {
                m_ClickTime[i] = 0;
            }
        }
    }

    void Start()
    {
        m_IDoubleClickHandler = gameObject.GetInterfaces<IDoubleClickHandler>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Utils.SafeInvoke(OnMouseEnter, eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Utils.SafeInvoke(OnMouseExit, eventData);
    }
}
