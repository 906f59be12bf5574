/*
 * A filter icon for one BroadcastServerOptions value with three looks. Ignored shows the
 * unfiltered sprite in the primary colour, on shows the filtered sprite in the primary colour, and
 * off shows the filtered sprite in the tertiary colour. SetState maps a BroadcastOptionStates
 * value to one of these looks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BroadcastOptionFilterUi : MonoBehaviour
{
    public Button m_FilterButton;
    public Image m_FilterImage;
    public Sprite m_FilteredSprite;
    public Sprite m_UnfilteredSprite;
    public BroadcastServerOptions m_BroadcastServerOption;

    public void SetIgnored()
    {
        m_FilterImage.sprite = m_UnfilteredSprite;
        m_FilterImage.color = SrColors.Primary;
    }

    public void SetOn()
    {
        m_FilterImage.sprite = m_FilteredSprite;
        m_FilterImage.color = SrColors.Primary;
    }

    public void SetOff()
    {
        m_FilterImage.sprite = m_FilteredSprite;
        m_FilterImage.color = SrColors.Tertiary;
    }

    public void SetState(BroadcastOptionStates state)
    {
        switch (state)
        {
            case BroadcastOptionStates.On:
            {
                SetOn();
            }
                break;
            case BroadcastOptionStates.Off:
            {
                SetOff();
            }
                break;
            case BroadcastOptionStates.Ignore:
            {
                SetIgnored();
            }
                break;
            default:
                // Any value outside the three handled states throws instead of leaving the icon
                // unchanged.
                throw new ArgumentOutOfRangeException("state", state, null);
        }
    }
}
