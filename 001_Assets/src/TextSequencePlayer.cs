using UnityEngine;
using System.Collections;
using System.IO;

using System.Xml.Serialization;

using Assets.Scripts.GamePlay.Sequencing;

/// <summary>
/// Plays a scripted block of typed text. On enable it clears the AutoTyper and deserialises the XML
/// text asset into a TextSequence. It then runs the commands in order. Text is appended and waited
/// on until typing stops, a pause waits that many unscaled seconds, and a speed command sets the
/// typer's characters per second.
/// </summary>
class TextSequencePlayer : MonoBehaviour {

  [Tooltip("Text file resource for sequence")]
  public TextAsset m_TextAsset;
  [Tooltip("Displays sequenced text")]
  public AutoTyper m_AutoTyper;

  [Tooltip("Disables this game object on completion of sequence")]
  public bool m_DisableOnComplete = true;

  [Tooltip("Debug helper to switch off pausing") ]
  public bool m_SkipPause = false;


  private bool SkipPause()
  {
    // This always returns false, so every pause command is waited out.
    return false;
  }

  void OnEnable () {
    m_AutoTyper.Text = string.Empty;
    // The sequence is loaded in this frame, before the coroutine is started by name with it as the
    // argument.
    StartCoroutine("PlaySequence", LoadTextSequence());
	}

  IEnumerator PlaySequence(TextSequence textSequence)
  {
    foreach (var command in textSequence.m_Commands)
    {
      if (command is TextCommand)
      {
        m_AutoTyper.Append((command as TextCommand).m_Text);
        // Waits until IsTyping returns false, so the next command starts only after this text has
        // finished typing.
        yield return this.WaitForBool(m_AutoTyper.IsTyping, false);
      }
      else if (command is PauseCommand && !SkipPause())
      {
        // The true flag makes the pause use unscaled time, so it is unaffected by time scale.
        yield return this.WaitForSeconds((command as PauseCommand).m_Time, true);
      }
      else if (command is TypeSpeedCommand)
      {
        m_AutoTyper.m_CharactersPerSecond = (command as TypeSpeedCommand).m_Cps;
      }
    }

    if(m_DisableOnComplete)
      gameObject.SetActive(false);
  }

  TextSequence LoadTextSequence()
  {
    var serlizer = new XmlSerializer(typeof(TextSequence));

    // The asset's text goes through a StringReader, and the result is cast with as, giving null if
    // the root is not a TextSequence.
    return serlizer.Deserialize(new StringReader(m_TextAsset.ToString())) as TextSequence;
  }

}
