using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Attach this script to a Text component to display the textual data associated
/// with a TextAsset in the GUI.
/// </summary>
[RequireComponent(typeof(Text))]
public class TextAssetUi : MonoBehaviour
{
    // The TextAsset to link to.
    public TextAsset m_TextAsset = null;

    // Copy the text data from the text asset to the component.
    public void Awake()
    {
        // The asset must be assigned before Awake or this throws; the text is copied once only.
        GetComponent<Text>().text = m_TextAsset.text;
    }
}
