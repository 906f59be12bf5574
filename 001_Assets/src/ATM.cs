/*
 * Models a hackable ATM that feeds money to the MoneyManager. Awake picks a base siphon rate from
 * a table, indexed by the Hackable component's required hacker level, and Start registers the ATM
 * with MoneyManager. When the hack state changes, MSG_Hacked makes MoneyManager recompute siphon
 * totals, rebuilds the map icon, autosaves and awards district achievements. Death pays out a
 * random sum and then runs the same refresh. The hack state is not stored here; it is always read
 * from Hackable.
 */
using UnityEngine;

public class ATM : MonoBehaviour, InfoManager.IGetMapToolTipText, UIEntityInfo.IInfoProvider
{
    [HideInInspector]
    public int m_ID = -1;

    [HideInInspector]
    public bool m_IsHacked { get { return  m_Hackable.IsHacked(); } }
    
    [HideInInspector]
    public MoneyManager m_MoneyManager;

    float m_SiphonAmount = 1f;
	float[] m_SiphonAmounts = new float[]{0.05f, 0.19f, 0.21f, 0.29f, 0.35f, 0.45f};

    public float m_MinDestroyPayout = 1.0f;
    public float m_MaxDestroyPayout = 2.0f;
    Hackable m_Hackable;
    
    GameObject m_MapIcon;

    void Awake()
    {
        m_Hackable = GetComponent<Hackable>();
        // The index is clamped to the table bounds: a required level of 7 reads 0.45, and -1 reads
        // 0.05.
        int siphonIdx = Mathf.Clamp(m_Hackable.m_hackerLevelRequired, 0, m_SiphonAmounts.Length - 1);
        m_SiphonAmount = m_SiphonAmounts[siphonIdx];

        SaveGame.OnReset += OnReset;
    }

    void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;
    }

    void OnReset(int pass, bool lastPass)
    {
        // Only the first reset pass rebuilds the icon, so the icon matches the hack state after
        // the reset.
        if(pass == 0)
        {
            UpdateIcon();
        }
    }

    void Start () 
    {
        m_MoneyManager = Manager.GetMoneyManager();
        MoneyManager.AddATMToList( this );
    }

    public void MSG_Hacked(bool val)
    {
        MoneyManager.UpdateSiphonAmount();
        UpdateIcon();

        // The autosave runs only while a game is in progress, and never on a remote network
        // client.
        if (Manager.ptr.GameInProgress && !SrNetworkManager.RemoteClient)
        {
            Manager.ptr.AutoSave();
        }

        m_MoneyManager.AwardAchievements(GetDistrict());
    }


	public void Death()
	{
		// The payout is uniform between min and max: with the defaults 1 and 2, a Random.value of
		// 0.5 gives 1.5.
		Manager.GetMoneyManager().OffsetFunds( Random.value * (m_MaxDestroyPayout - m_MinDestroyPayout) + m_MinDestroyPayout, true , true );
		MSG_Hacked(false);
	}


    public void MSG_Regenerate()
    {

    }

    public float GetSiphonAmount()
	{
		float defaultValue = 0f;
        // An unhacked ATM contributes nothing, even though its potential rate is above zero.
        if (m_IsHacked)
        {
            defaultValue = GetPotentialSiphonAmount();
        }
		return defaultValue;
	}

    //This function will return : regardless of whether it is supplying money right now
    public float GetPotentialSiphonAmount()
    {
        float val = m_SiphonAmount;
        // A district bonus multiplies the base rate: 0.21 with a multiplier of 2 gives 0.42.
        if (ProgressionManager.Get().HasDistrictBonus(ProgressionManager.BonusType.atmSiphonAmountIncrease, GetDistrict()))
        {
            val *= ProgressionManager.Get().GetDistrictBonus(ProgressionManager.BonusType.atmSiphonAmountIncrease, GetDistrict());
        }
        
        return val;
    }

    District GetDistrict()
    {
        return (TileMap.Get().GetDistrict(transform.position));
    }

    public void UpdateIcon()
    {
        // The old icon is destroyed first, so repeated calls do not pile up icons.
        if (m_MapIcon != null)
        {
            Manager.Destroy(m_MapIcon);
        }

        if (m_IsHacked)
        {
            m_MapIcon = Instantiate(AIWorld.Get().m_MapIconATMHacked.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
        }
        else
        {
            // An unhacked ATM gets an icon only in districts where progression makes ATMs visible;
            // otherwise no new icon is made.
            if (ProgressionManager.Get().AtmsVisibleInDistrict(TileMap.Get().GetDistrict(transform.position)))
            {
                m_MapIcon = Instantiate(AIWorld.Get().m_MapIconATM.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
            }
        }
        
        if (m_MapIcon != null)
        {
            // With worldPositionStays false, the zero spawn position becomes a local offset, which
            // places the icon on the ATM.
            m_MapIcon.transform.SetParent(transform, false);
        }
    }


    public string GetDescription()
    {
        return TextManager.GetLoc("INFO_DESC_ATM", true, false);
    }

    public string GetSummary()
    {
        if (m_IsHacked)
        {
            return string.Format(TextManager.GetLoc("INFO_SUMMARY_ATM_HACKED", true, false), GetSiphonAmount());
        }
        else
        {
            return string.Format(TextManager.GetLoc("INFO_SUMMARY_ATM_NOT_HACKED", true, false), GetPotentialSiphonAmount());
        }
    }

    public int GetOrderOffset()
    {
        return -1;
    }

    public string GetMapToolTipText()
    {
        if (m_IsHacked)
        {
            return TextManager.GetLoc("TOOLTIP_ATM", true, false);
        }
        else if (ProgressionManager.Get().AtmsVisibleInDistrict(TileMap.Get().GetDistrict(transform.position)))
        {
            return TextManager.GetLoc("TOOLTIP_ATM_NOT_ACTIVATED", true, false);
        }
        return null;
    }

    public string GetMapLegendText()
    {
        return GetMapToolTipText();
    }
}
