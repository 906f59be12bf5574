/*
 * Shows the cost and count of one item, refilled every frame from the item given to SetItem.
 * Prototype items show a localized prototype label in their own colour and no count. Items with a
 * positive count show a zero cost in the affordable colour. Other items show their cost from the
 * item manager, coloured by whether the money manager says it can be afforded. A null item clears
 * both texts.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class ItemStatusField : MonoBehaviour
{
    public Text m_CostText;
    public Text m_Count;

    public Color m_CanAffordColour;
    public Color m_IsPrototypeColour;
    public Color m_CantAffordColour;
    
    protected ItemManager.ItemData m_ItemData;

    void PopulateFields()
    {
        if (m_ItemData == null)
        {
            ClearAll();
        }
        else
        {
            if (m_ItemData.IsPrototype() == true)
            {
                m_CostText.text = TextManager.GetLoc("PROTOTYPE");
                m_CostText.color = m_IsPrototypeColour;
                m_Count.text = string.Empty;
            }
            else
            {
                // A positive count shows a zero price; for example, a count of 2 shows zero cost
                // in the affordable colour and 2 as the count.
                if (m_ItemData.Count > 0)
                {
                    // "{0:C2}" formats the value as currency with two decimals in the text
                    // manager's current culture.
                    m_CostText.text = string.Format(TextManager.Get().CurrentCultureInfo, "{0:C2}", 0);
                    m_CostText.color = m_CanAffordColour;
                }
                else
                {
                    m_CostText.text = string.Format(TextManager.Get().CurrentCultureInfo, "{0:C2}", m_ItemData.GetCost(Manager.GetItemManager()));
                    m_CostText.color = (Manager.GetMoneyManager().CanAfford(m_ItemData.GetCost(Manager.GetItemManager()))) ? m_CanAffordColour : m_CantAffordColour;
                }

                // The count uses the invariant culture, so its digits do not change with locale.
                m_Count.text = m_ItemData.Count.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    void Update()
    {
        PopulateFields();
    }

    public void SetItem(ItemManager.ItemData itemData)
    {
        m_ItemData = itemData;
        PopulateFields();
    }

    protected void ClearAll()
    {
        m_CostText.text = string.Empty;
        m_Count.text = string.Empty;
    }

}
