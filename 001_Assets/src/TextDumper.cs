/*
 * On every enable, starts a coroutine that hands the whole text asset to the AutoTyper and then
 * waits on its IsTyping state.
 */
using System.Collections;
using UnityEngine;

class TextDumper : MonoBehaviour{
    [Tooltip("Text file resource for sequence")]
    public TextAsset m_TextAsset;

    [Tooltip("Displays sequenced text")]
    public AutoTyper m_AutoTyper;

    void OnEnable() {
        StartCoroutine("PlaySequence");
    }

    IEnumerator PlaySequence() {
        m_AutoTyper.Text = m_TextAsset.ToString();
        yield return this.WaitForBool(m_AutoTyper.IsTyping, false);
    }
}
