/*
 * Grants a progression bonus when performed, at global, district, compound or faction scope. It
 * also builds highlighted reward text that shows whether the bonus is acquired, judged by whether
 * this object is active in the hierarchy. The district comes from the field or from a search up
 * the parent transforms.
 */
using UnityEngine;
using Assets.Scripts.Messaging;

public class QDistrictBonus : QBase, IQ_RewardDescription
{
	public enum BonusLevel
	{
		Global,
		District,
		Compound,
		Faction,
	}
	[Header("Will use local if not set")]
	public District 					m_District  = global::District.NONE;		// district
	public GroupID						m_Faction;
	public Compound.CompoundType		m_Compound;
	public ProgressionManager.BonusType m_Bonus;
	public BonusLevel					m_BonusLevel = BonusLevel.District;


	protected override void PerformAction()
	{
		Debug.LogError(Utils.fullname(transform) + "SetBouns: PerformAction: " + m_BonusLevel);
		base.PerformAction();

		ProgressionManager iPM = Manager.GetProgressionManager();

		// Global uses only m_Bonus, and Faction adds only m_Faction. District resolves the
		// district, and Compound adds m_Compound to it.
		switch (m_BonusLevel)
		{
		case BonusLevel.Global:
			iPM.SetGlobalBonus(m_Bonus, true);
			break;
		case BonusLevel.District:
			iPM.SetDistrictBonus(m_Bonus, GetDistrict(), true);
			break;
		case BonusLevel.Compound:
			iPM.SetCompoundBonus(m_Bonus, GetDistrict(), m_Compound, true);
			break;
		case BonusLevel.Faction:
			iPM.SetFactionBonus(m_Bonus, m_Faction, true);
			break;
		}
	}

	/// <summary>
	/// Returns District.NONE, after logging an error, when no district is set or found above.
	/// </summary>
	District GetDistrict()
	{
		District iDistrict = m_District;
		// An explicit district wins, and only NONE triggers the search up the parents.
		if (iDistrict == District.NONE)
			iDistrict = DistrictGroup.SearchParentsForDistrict(transform);
		// If the search also fails, NONE is still returned and passed on to the progression
		// manager.
		if (iDistrict == global::District.NONE)
		{
			Debug.LogError("Can not find district to award bonuses", transform);
		}

		return iDistrict;
	}

	//=================================================================================
	// IQ_RewardDescription
	//=================================================================================
	public string GetRewardDescription()
	{
		string iText = string.Empty;
		
		ProgressionManager iPM = Manager.GetProgressionManager();

		switch (m_BonusLevel)
		{
		case BonusLevel.Global:
			// The status reads NOTACQUIRED while this object is inactive in the hierarchy, and
			// ACQUIRED once it is active.
			iText += "\n" + iPM.GetBonusDescription(m_Bonus) + " : " + (!gameObject.activeInHierarchy ? TextManager.GetLoc("NOTACQUIRED") : TextManager.GetLoc("ACQUIRED"));
			break;
		case BonusLevel.District:
			iText += "\n" + iPM.GetBonusDescription(m_Bonus, GetDistrict()) + " : " + (!gameObject.activeInHierarchy ? TextManager.GetLoc("NOTACQUIRED") : TextManager.GetLoc("ACQUIRED"));
			break;
		case BonusLevel.Compound:
			iText += "\n" + iPM.GetBonusDescription(m_Bonus, GetDistrict(), m_Compound) + " : " + (!gameObject.activeInHierarchy ? TextManager.GetLoc("NOTACQUIRED") : TextManager.GetLoc("ACQUIRED"));
			break;
		case BonusLevel.Faction:
			iText += "\n" + iPM.GetBonusDescription(m_Bonus, m_Faction) + " : "+ (!gameObject.activeInHierarchy?TextManager.GetLoc("NOTACQUIRED"):TextManager.GetLoc("ACQUIRED"));
			break;
		}

		// iText stays empty only when m_BonusLevel holds a value outside the four cases. For
		// Global it becomes "<HIGHLIGHT>\n<description> : <ACQUIRED text></HIGHLIGHT>".
		if (iText.Length > 0)
		{
			iText = "<HIGHLIGHT>" + iText + "</HIGHLIGHT>";
		}
			return iText;
	}

}
