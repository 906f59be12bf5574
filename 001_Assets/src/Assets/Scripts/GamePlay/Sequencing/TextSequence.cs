/*
 * Data classes that XmlSerializer maps a text sequence document onto, one class for each kind of
 * command the sequence can hold.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace Assets.Scripts.GamePlay.Sequencing
{
  public class PauseCommand
  {
    [XmlAttribute("time")]
    public float m_Time;
  };

  public class TextCommand
  {
    [XmlText]
    public string m_Text;
  };

  public class TypeSpeedCommand
  {
    [XmlAttribute("cps")]
    public float m_Cps;
  };

  public class TextSequence
  {
    /// <summary>
    /// The Pause, Speed and Text children of Commands become PauseCommand, TypeSpeedCommand and
    /// TextCommand objects, kept in document order.
    /// </summary>
    [XmlArray("Commands"), XmlArrayItem(typeof(PauseCommand), ElementName = "Pause")]
    [XmlArrayItem(typeof(TypeSpeedCommand), ElementName = "Speed")]
    [XmlArrayItem(typeof(TextCommand), ElementName = "Text")]
    public object[] m_Commands;
  }
}
