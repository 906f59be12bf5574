/*
 * Fills a panel's three texts from an InfoManager.InfoData entry and shows a price with an enabled
 * purchase button only when the info manager allows buying it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     Handler class for map info panel
/// </summary>
public class MapInfoPanelUi : MonoBehaviour
{

    public Button m_PurchaseButton;
    public Text m_NameText;
    public Text m_InfoText;
    public Text m_PurchaseCostText;

    protected InfoManager.InfoData m_InfoData;

    public void SetInfoData(InfoManager.InfoData infoData)
    {
        m_InfoData = infoData;
        if (infoData == null)
        {
            m_NameText.text = string.Empty;
            m_InfoText.text = string.Empty;
            m_PurchaseCostText.text = string.Empty;
        }
        else
        {
            m_NameText.text = m_InfoData.m_Name;
            m_InfoText.text = m_InfoData.GetDescription();
            if (Manager.GetInfoManager().CanPurchaseInfo(m_InfoData.m_ID))
            {
                // A cost of 250 shows as "$250"; when purchase is not allowed, the price text is
                // blanked and the button component disabled.
                m_PurchaseCostText.text = string.Format("${0}", m_InfoData.GetCost());
                m_PurchaseButton.enabled = true;
            }
            else
            {
                m_PurchaseCostText.text = string.Empty;
                m_PurchaseButton.enabled = false;
            }
        }

    }
}
