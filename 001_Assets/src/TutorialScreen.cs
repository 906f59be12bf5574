/*
 * A two-page tutorial screen that pauses time through its own time scaler while open. Show pauses
 * time, sets the debug hide-UI flag and opens on page 1. BtnPressed handles id 0 as close, 1 as
 * page 1 and 2 as page 2, and Hide undoes what Show did.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


// Paged tutorial screen that pauses the game while it is shown.
public class TutorialScreen : MonoBehaviour
{
    public RectTransform m_Page1;
    public RectTransform m_Page2;

    protected TimeManager.TimeScaler m_TimeScaler;

    private void Awake()
    {
        // The scaler is created in Awake so it exists before Show or Hide is called.
        m_TimeScaler = TimeManager.AddTimeScaler(1 );
    }

    public void Show()
    {
        m_TimeScaler.Pause();
        DebugOptions.Get().m_HideUI = true;
        gameObject.SetActive(true);
        m_Page1.gameObject.SetActive(true);
        m_Page2.gameObject.SetActive(false);
    }

    public void Hide()
    {
        // The guard keeps a Hide on a screen that is already hidden from resetting the scaler or
        // the flag again.
        if(gameObject.activeInHierarchy)
        {
            m_TimeScaler.Reset();
            DebugOptions.Get().m_HideUI = false;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Any id other than 0, 1 or 2 does nothing.
    /// </summary>
    public void BtnPressed(int id)
    {
        switch(id)
        {
            case 0:
                Hide();
                break;
            case 1:
                m_Page1.gameObject.SetActive(true);
                m_Page2.gameObject.SetActive(false);
                break;
            case 2:
                m_Page1.gameObject.SetActive(false);
                m_Page2.gameObject.SetActive(true);
                break;
        }
    }

    

}
