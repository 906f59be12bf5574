/*
 * Drives a detail panel that shows an entity's summary, typed detail text, either a static image
 * or a live portrait, and any extra UI elements that callers attach. Attached elements are
 * reparented under the panel and tracked in a lazily created list, so DestroyCustomUis can remove
 * them all and leave the panel ready for reuse. Visibility is simply the panel GameObject's own
 * active flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoPanel : MonoBehaviour
{
    public Text m_SummaryText;

    public Button m_BuyButton;

    public AutoTyper m_DetailText;

    public LivePortraitUi m_LivePortrait;

    public Image m_StaticImage;

    protected List<RectTransform> m_CustomUis;

    /// <summary>
    /// Creates the list on first access, so callers never receive null; DestroyCustomUis reads the
    /// field directly, so a panel with no custom UI allocates nothing.
    /// </summary>
    public List<RectTransform> CustomUis
    {
        get
        {
            if (m_CustomUis == null)
            {
                m_CustomUis = new List<RectTransform>();
            }
            return m_CustomUis;
        }
    }

    public void SetDetailText(string detailText)
    {
        m_DetailText.Text = detailText;
    }

    public void SetSummaryText(string summaryText)
    {
        m_SummaryText.text = summaryText;
    }

    public void SetImage(Sprite imageSprite)
    {
        m_StaticImage.sprite = imageSprite;
        // A null sprite hides the image object rather than leaving an empty Image visible.
        m_StaticImage.gameObject.SetActive(m_StaticImage.sprite != null);
    }

    /// <summary>
    /// Returns whether the portrait was shown; an invalid target hides the portrait, so the caller
    /// can tell whether it is in use.
    /// </summary>
    public bool SetAiEntity(AIEntity aiEntity)
    {
        if (m_LivePortrait.ValidTarget(aiEntity))
        {
            m_LivePortrait.AIEntity = aiEntity;
            m_LivePortrait.gameObject.SetActive(true);
            return true;
        }
        m_LivePortrait.gameObject.SetActive(false);
        return false;
    }

    public void Hide()
    {
        base.gameObject.SetActive(false);
    }

    public void Show()
    {
        base.gameObject.SetActive(true);
    }

    public bool IsVisible()
    {
        return base.gameObject.activeSelf;
    }

    public void AddCustomUi(RectTransform rectTransform)
    {
        CustomUis.Add(rectTransform);
        // Passing false for worldPositionStays keeps the element's local layout values instead of
        // preserving its world position.
        rectTransform.SetParent(base.transform, false);
    }

    public void DestroyCustomUis()
    {
        if (m_CustomUis == null)
        {
            return;
        }
        foreach (RectTransform customUi in m_CustomUis)
        {
            Manager.Destroy(customUi.gameObject);
        }
        // Clearing after destruction leaves the list empty for later AddCustomUi calls, so no
        // destroyed objects remain in it.
        m_CustomUis.Clear();
    }
}
