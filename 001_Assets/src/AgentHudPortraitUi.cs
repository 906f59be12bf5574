/*
 * Overlays an agent portrait with revive and respawn progress and with the cost to respawn now,
 * all refreshed every LateUpdate. Assigning AgentAi caches its Health and passes the agent's class
 * to the AgentPortraitUi on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class AgentHudPortraitUi : MonoBehaviour {
  [Tooltip("Overlays portrait and shows a timer for respawn")]
  public Image m_RespawnTimerImage;
  [Tooltip("Overlays portrait and shows a timer for revive (action)")]
  public Image m_ReviveTimerImage;
  [Tooltip("Shows cost to respawn now")]
  public Text m_Text;

  protected AgentAI m_AgentAi;
  protected Health m_AgentHealth;

  string m_RespawnToken;

  public AgentAI AgentAi {
    get { return m_AgentAi; }
    set {
      if (m_AgentAi != value) {
        m_AgentAi = value;
        OnAgentAiChanged();
      }
    }
  }

  public Health AgentHealth {
    get { return m_AgentHealth; }
  }


  void OnAgentAiChanged() {
    if (AgentAi) {
      m_AgentHealth = MonoBehaviourExtensions.GetComponent<Health>(AgentAi, true);

      // Requires an AgentPortraitUi on this object.
      GetComponent<AgentPortraitUi>().AgentClass = AgentAi.GetClass();
    }
  }


  void OnEnable() {
    m_RespawnToken = TextManager.GetLoc("RESPAWN_NOW_COST", true, false);
  }


  void UpdateTimer(Image timerImage, float timerValue) {
    // The timer is shown only for values in (0, 1]; 0, negative values and values above 1 hide it.
    if (timerValue > 0 && timerValue <= 1f) {
      timerImage.enabled = true;
      timerImage.fillAmount = timerValue;
    }
    else {
      timerImage.enabled = false;
    }
  }


  void UpdateRespawnTimer() {
    m_RespawnTimerImage.enabled = AgentAi && AgentAi.ShouldShowRespawnButton();

    if (m_RespawnTimerImage.enabled) {
      float timerValue = AgentAi.GetRespawnTimePct();
      // Inverted so the overlay shrinks as respawn nears: 0.3 progress gives a fill of 0.7.
      UpdateTimer(m_RespawnTimerImage, 1f - timerValue);

      m_Text.enabled = true;
      // The localized token loaded in OnEnable is formatted with the current respawn cost and the
      // XP respawn cost as arguments 0 and 1.
      m_Text.text = string.Format(m_RespawnToken, AgentAi.GetCurrentRespawnCost(), AgentAi.GetCurrentXPRespawnCost());
    }
    else {
      m_Text.enabled = false;
    }
  }

  void UpdateTimers() {
    UpdateTimer(m_ReviveTimerImage, GetReviveTimerValue());
    UpdateRespawnTimer();
  }


  float GetReviveTimerValue() {
    // Revive progress is shown only while the agent is unconscious.
    return AgentHealth && !AgentHealth.is_concious ? AgentHealth.GetActivityProgress() : 0f;
  }


  void LateUpdate() {
    UpdateTimers();
  }
}
