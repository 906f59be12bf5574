/*
 * Shows the cost and title of a purchasable item and switches between two colour stylers,
 * depending on whether the money manager says the cost is affordable. The content refreshes when
 * an item is assigned and each time the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseInfoButton : MonoBehaviour
{
    public Button m_Button;
    public Text m_Cost;
    public Text m_PurchaseTitle;
    public ColorStyler m_CanAfford;
    public ColorStyler m_CantAfford;

    protected IQ_Purchasable m_PurchaseInfo;

    public Button Button
    {
        get { return m_Button; }
    }

    public Text Cost
    {
        get { return m_Cost; }
    }

    /// <summary>
    /// Setting this refreshes the button at once; a null value leaves the previous text and styling
    /// in place.
    /// </summary>
    public IQ_Purchasable PurchaseInfo
    {
        get { return m_PurchaseInfo; }
        set
        {
            m_PurchaseInfo = value;
            OnPurchaseInfoChanged();
        }
    }

    public void OnEnable()
    {
        UpdateContent();
    }

    void OnPurchaseInfoChanged()
    {
        UpdateContent();
    }

    void UpdateContent()
    {
        if (PurchaseInfo != null)
        {
            // The cost is formatted as currency with no decimal digits, in the text manager's
            // current culture.
            m_Cost.text = PurchaseInfo.GetCost().ToString("C0", TextManager.Get().CurrentCultureInfo);

            bool canAfford = Manager.GetMoneyManager().CanAfford(PurchaseInfo.GetCost());

            // Exactly one styler is left enabled; the other is switched off first.
            if (canAfford)
            {
                m_CantAfford.enabled = false;
                m_CanAfford.enabled = true;
            }
            else
            {
                m_CanAfford.enabled = false;
                m_CantAfford.enabled = true;
            }

            m_PurchaseTitle.text = PurchaseInfo.GetPurchaseTitle();
        }
    }
}
