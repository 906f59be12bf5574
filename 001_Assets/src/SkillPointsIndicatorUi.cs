/*
 * Shows a skill-point badge for one agent class and animates it until the points are acknowledged.
 * Update polls the skill manager every frame. Clicking the button, which only works while a game
 * is in progress, selects that agent through a simulated double-click and then opens the skills
 * screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class SkillPointsIndicatorUi : MonoBehaviour
{
    [Tooltip("Displayed image")]
    public Image m_Image;

    [Tooltip("Controls animation")]
    public Animator m_Animator;

    protected AgentAI.AgentClass m_AgentClass;

    /// <summary>
    /// Mirrors the animator boolean so that Play and Stop write to the animator only when the value
    /// changes. OnEnable resyncs it from the animator.
    /// </summary>
    protected bool m_IsAnimating = false;

    [Tooltip("Name of animator boolean to control animation")]
    public string m_TriggerBoolean = "animated";

    public AgentAI.AgentClass AgentClass
    {
        get
        {
            return m_AgentClass;
        }

        set
        {
            m_AgentClass = value;
        }
    }

    private void OnEnable()
    {
        m_IsAnimating = IsAnimating();
    }

    bool IsAnimating()
    {
        return m_Animator.isActiveAndEnabled && m_Animator.GetBool(m_TriggerBoolean);
    }

    bool SkillPointsAvailable()
    {
        return AgentSkillData != SkillManager.AgentData.None && AgentSkillData.m_AvailableSkillPoints > 0;
    }

    /// <summary>
    /// The data is looked up again on every access and yields None when no skill manager exists.
    /// </summary>
    SkillManager.AgentData AgentSkillData
    {
        get
        {
            if (Manager.GetSkillManager())
            {
                return Manager.GetSkillManager().GetAgentSkillData(AgentClass);
            }

            return SkillManager.AgentData.None;
        }
    }

    bool SkillPointsAcknowledged()
    {
        return AgentSkillData != null && AgentSkillData.m_SkillPointsAcknowledged == true;
    }

    void OnClick()
    {
        if (!Manager.ptr.GameInProgress)
        {
            return;
        }

        Manager.GetInputControl().OnDoubleClickEntity(PointerEventData.InputButton.Left, AgentAI.GetAgent(AgentClass).Selectable);
        Manager.GetUIManager().ShowSkills();
    }

    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    /// <summary>
    /// The badge is visible whenever points are available. It pulses while the points are
    /// unacknowledged, stays still once they are acknowledged, and is hidden when none remain.
    /// </summary>
    void Update()
    {
        if (SkillPointsAvailable())
        {
            if (!m_Image.gameObject.activeSelf)
            {
                m_Image.gameObject.SetActive(true);
            }

            if (SkillPointsAcknowledged())
            {
                Stop();
            }
            else
            {
                Play();
            }
        }
        else if (m_Image.gameObject.activeSelf)
        {
            m_Image.gameObject.SetActive(false);
        }
    }

    void Play()
    {
        if (!m_IsAnimating)
        {
            // The assignment inside the call updates the cached flag and passes the same value to
            // the animator.
            m_Animator.SetBool(m_TriggerBoolean, m_IsAnimating = true);
        }
    }

    void Stop()
    {
        if (m_IsAnimating)
        {
            m_Animator.SetBool(m_TriggerBoolean, m_IsAnimating = false);
        }
    }
}
