/*
 * Shows an agent's signal strength as one sprite from a set, checked every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class AgentHudSignalLevelUi : MonoBehaviour {
  public Sprite[] m_SignalLevelSprites;

  protected AgentAI.AgentClass m_AgentClass;
  protected Image m_Image;

  public AgentAI.AgentClass AgentClass {
    get { return m_AgentClass; }
    set { m_AgentClass = value; }
  }

  void Start() {

  }


  Sprite GetSignalLevelSprite() {
    // The level is clamped to the sprite count and picks a sprite at level minus 1: with 3
    // sprites, strength 5 uses index 2, and strength 0 gives no sprite and a hidden image.
    int level = Mathf.Clamp(AgentAI.GetAgent(m_AgentClass).GetSignalStrength(), 0, m_SignalLevelSprites.Length);
    return level > 0 ? m_SignalLevelSprites[(level - 1)] : null;
  }


  void Update() {
    Image image = GetSignalLevelImage();
    image.sprite = GetSignalLevelSprite();
    image.enabled = image.sprite != null;
  }


  Image GetSignalLevelImage() {
    return m_Image ?? (m_Image = GetComponent<Image>());
  }
}
