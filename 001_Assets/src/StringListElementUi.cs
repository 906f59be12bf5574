/*
 * String list element whose Text label holds the data: setting writes the label, and GetItemData
 * reads it back.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StringListElementUi : ListElementUi<string>
{
    public Text m_Text;

    public override void SetListElementData(string listElementData)
    {
        m_Text.text = listElementData;
    }

    public override string GetItemData()
    {
        return m_Text.text;
    }
}
