/*
 * Shows the available skill points of the configured agent class and refreshes them every frame.
 * The count comes from the skill manager and is written into a cached Text.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof (Text))]
public class AgentSkillPointsUi : MonoBehaviour
{
	//public exposed
	 public AgentAI.AgentClass m_AgentClass;

	//protected
	 protected Text m_SkillPointsText;

	public Text SkillPointsText
	{
		// The lookup searches this object and its children, including inactive ones, and stays
		// cached once it finds a Text.
		get { return m_SkillPointsText ?? (m_SkillPointsText = gameObject.GetComponentInChildren<Text>(true)); }
	}

	public AgentAI.AgentClass AgentClass
	{
		get { return m_AgentClass; }
		set { m_AgentClass = value; }
	}

	private void Update()
	{
		UpdateSkillPoints();
	}

	private void UpdateSkillPoints()
	{
		SkillPointsText.text = string.Format
		(
			"{0}", Manager.GetSkillManager().GetAgentSkillData(AgentClass).m_AvailableSkillPoints
		);
	}
}
