/*
 * Shows one LeaderboardData row in five Text fields. The fields are filled when data is set and
 * rewritten every frame from the data this element holds.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardListElementUi : ListElementUi<LeaderboardData> {


	public Text m_RankField;
	public Text m_NameField;
	public Text m_ScoreField;
	public Text m_DeathsField;
	public Text m_Progress;

	private LeaderboardData m_ListElementData;


	// Update is called once per frame
	void Update () {
		PopulateFields();
	}

	void PopulateFields() {
		m_NameField.text = m_ListElementData.m_Name;
		m_RankField.text = "" + m_ListElementData.m_Rank;
		// Progress is a float shown with default string formatting, with no rounding or percent
		// sign.
		m_Progress.text = "" + m_ListElementData.m_Progress;
		m_ScoreField.text = "" + m_ListElementData.m_Score;
		m_DeathsField.text = "" + m_ListElementData.m_Deaths;
	}

	public override void SetListElementData(LeaderboardData listElementData) {
		m_ListElementData = listElementData;
		PopulateFields();
	}

	public override LeaderboardData GetItemData() {
		return m_ListElementData;
	}
}
