/*
 * Holds the player's funds and the bank siphon rate, and keeps a static registry of ATMs that
 * drives the rate, the district counts, the achievements and the saves. When this process is
 * offline or is the server, writes go through the networked copy if it exists. Otherwise, on a
 * remote client or before the copy is created, the Do* methods apply the value here, broadcast it
 * through ValueBroadcaster and, for funds, raise OnFundsChange. Update adds the siphon rate times
 * the interval to the funds every five seconds on all but remote clients. Awake snapshots a
 * default state, which OnReset restores through FromSave.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class MoneyManager : MonoBehaviour
{
    /// <summary>
    /// Starting balance of 1000, which Awake's default snapshot records, so OnReset restores it.
    /// </summary>
    private float m_PlayersCurrentFunds = 1000.0f;
    public MoneyManagerNetworked m_MoneyManagerNetworkedPrefab;
    private MoneyManagerNetworked m_MoneyManagerNetworked;

    private float[] m_CurrentBankSiphonAmounts;
    private float m_CurrentBankSiphonTotal = 0.0f;
    /// <summary>
    /// The broadcast IDs stay -1 until Awake looks them up by name.
    /// </summary>
    private int m_BroadcastMoneyID = -1;
    private int m_BroadcastCurrentSiphonAmountID = -1;
    /// <summary>
    /// Seconds between siphon payouts; DoSiphon also multiplies the per-second siphon total by this
    /// value.
    /// </summary>
    private float m_UpdateInterval = 5.0f;

    private SaveMoneyManager m_DefaultState;

    public delegate void OnFundsChangeDelegate();
    public event OnFundsChangeDelegate OnFundsChange;

    public void FromSave(SaveMoneyManager save)
    {
        SetCurrentFunds(save.m_PlayersCurrentFunds);

        // The lookup is built from every ATM object found in the scene, not from the static
        // registry. An ID seen twice is logged, and only the first ATM with that ID is kept.
        ATM[] atms = GameObject.FindObjectsOfType<ATM>();
        Dictionary<int, ATM> lookup = new Dictionary<int, ATM>();
        foreach (ATM atm in atms)
        {
            if (lookup.ContainsKey(atm.m_ID))
            {
                Debug.LogError("duplicate atm key in save game id: " + atm.m_ID);
            }
            else
            {
                lookup.Add(atm.m_ID, atm);
            }

            // Every ATM flagged as hacked is set idle first, so the saved ID list alone decides
            // which ones are set hacked below.
            if (atm.m_IsHacked)
            {
                atm.GetComponent<Hackable>().SetState(Hackable.HackableState.idle);
            }
        }

        foreach (int atmId in save.m_HackedATMs)
        {
            ATM atm = null;
            if (lookup.TryGetValue(atmId, out atm))
            {
                atm.GetComponent<Hackable>().SetState(Hackable.HackableState.hacked);
            }
            else
            {
                Debug.LogWarning("failed to find hacked atm id: " + atmId);
            }
        }

        // The siphon total and achievements are recomputed last, after the hacked states are
        // applied.
        DoUpdateSiphonAmount();
        AwardAchievements();
    }

    MoneyManagerNetworked MoneyManagerNetworkedInst
    {
        get { return m_MoneyManagerNetworked; }
    }

    MoneyManagerNetworked CreateMoneyManagerNetworked()
    {
        var mm = GameObject.Instantiate (m_MoneyManagerNetworkedPrefab);
        SrNetworkManager.Spawn(mm.gameObject);
        return mm;
    }

    public void AssignMoneyManagerNetworkedObj(MoneyManagerNetworked mmn)
    {
        // Only one networked copy is kept: a different earlier copy is destroyed before the new
        // one is stored and parented under this object.
        if (m_MoneyManagerNetworked != null && m_MoneyManagerNetworked != mmn)
            GameObject.Destroy(m_MoneyManagerNetworked.gameObject);

        m_MoneyManagerNetworked = mmn;
        mmn.transform.SetParent(this.transform);
    }

    public float CurrentBankSiphonTotal
    {
        get { return m_CurrentBankSiphonTotal; }
    }

    public float GetCurrentFunds()
    {
        return m_PlayersCurrentFunds;
    }

    public bool CanAfford(float _cost)
    {
        // Spending the exact balance is allowed: funds of 100 and a cost of 100 leave 0, which
        // passes.
        return m_PlayersCurrentFunds - _cost >= 0.0f;
    }

    public void SetCurrentFunds(float funds)
    {
        // True when no client is running or when this is the server or host. A remote client skips
        // the networked copy and sets its local value directly, and so does any process before the
        // copy exists.
        if (!NetworkClient.active || NetworkServer.active)
        {
            if (MoneyManagerNetworkedInst != null)
            {
                // On a host, the networked setter runs its hook, which calls DoSetCurrentFunds
                // back here, so the local value and the broadcast follow.
                MoneyManagerNetworkedInst.SetCurrentFunds(funds);
                return;
            }
        }

        DoSetCurrentFunds(funds);
    }

    public void DoSetCurrentFunds(float funds)
    {
        m_PlayersCurrentFunds = funds;
        ValueBroadcaster._Broadcast(m_BroadcastMoneyID, m_PlayersCurrentFunds);
        if (OnFundsChange != null)
            OnFundsChange();
    }

    void SetBankSiphonTotal(float amount)
    {
        if (!NetworkClient.active || NetworkServer.active)
        {
            if (MoneyManagerNetworkedInst != null)
            {
                MoneyManagerNetworkedInst.SetBankSiphonTotal
                    (amount);
                return;
            }
        }

        DoSetBankSiphonTotal(amount);
    }

    public void DoSetBankSiphonTotal(float amount)
    {
        m_CurrentBankSiphonTotal = amount;
        ValueBroadcaster._Broadcast(m_BroadcastCurrentSiphonAmountID, m_CurrentBankSiphonTotal);
    }

    public bool OffsetFunds(float _offset, bool instantUpdateUI = true, bool forceServerCommand = true)
    {
        // Affordability is checked on the negated offset, so it passes when funds plus the offset
        // stay at or above 0. Spending 300 from 1000 checks 1000 - 300 = 700 >= 0.
        bool ok = CanAfford(-_offset);
        if (!ok)
        {
            if (instantUpdateUI)
                ShowFailedFundsHud(_offset);
        }
        
        if (ok)
        {
            //fast forward to the client send message
            if ((forceServerCommand || NetworkServer.active) &&
                MoneyManagerNetworkedInst != null)
            {
                MoneyManagerNetworkedInst.OffsetFunds(_offset, instantUpdateUI, forceServerCommand);
                return ok;
            }

            // Reached when no networked copy exists, or on a non-server when forceServerCommand is
            // false.
            DoOffsetFunds(_offset, instantUpdateUI);
        }
        return ok;
    }

    public void DoOffsetFunds(float _offset, bool instantUpdateUI)
    {
        if (!CanAfford(-_offset))
        {
            Debug.LogWarning("We should never come in here anymore... it should early out in OffsetFunds");
            if (instantUpdateUI)
                ShowFailedFundsHud(_offset);
        }
        else
        {
            // The new balance goes through SetCurrentFunds, so it is routed through the networked
            // copy where that applies.
            SetCurrentFunds(m_PlayersCurrentFunds + _offset);
            if (instantUpdateUI)
            {
                if (Manager.GetUIManager() != null)
                {
                    Manager.GetUIManager().CreateFloatingFundsText(_offset, false);
                }
                if (_offset < 0.0f)
                {
                    Manager.GetAudioManager().Play(Manager.GetAudioManager().m_PurchaseSuccess);
                }
            }
        }
    }

    public static void ShowFailedFundsHud(float _offset)
    {
        if (Manager.GetUIManager() != null)
        {
            Manager.GetUIManager().CreateFloatingFundsText(_offset, true);
        }
        Manager.GetAudioManager().Play(Manager.GetAudioManager().m_PurchaseFail);
    }

    // Use this for initialization
    public void Awake()
    {
        SrNetworkManager.RegisterPrefab(m_MoneyManagerNetworkedPrefab.gameObject);

        //register for save game events to request a refresh
        SaveGame.OnReset += OnReset;

        // One slot per Banks name, minus one: the 16 names give 15 slots.
        string[] bank_names = System.Enum.GetNames(typeof(Banks));
        m_CurrentBankSiphonAmounts = new float[bank_names.Length - 1];
        for (int i = 0; i < m_CurrentBankSiphonAmounts.Length; ++i)
        {
            m_CurrentBankSiphonAmounts[i] = 0.0f;
        }

        m_BroadcastMoneyID = ValueBroadcaster.GetIDIndex ("PLAYER_CURRENT_FUNDS");
        m_BroadcastCurrentSiphonAmountID = ValueBroadcaster.GetIDIndex ("PLAYER_CURRENT_SIPHON_AMOUNT");

        // Taken last, after the broadcast IDs are set. It records the current funds and the IDs of
        // hacked ATMs already in the static registry.
        m_DefaultState = new SaveMoneyManager(this);
    }

    void OnDestroy()
    {
        // Unsubscribing stops the static SaveGame.OnReset event from calling a destroyed manager.
        SaveGame.OnReset -= OnReset;
    }

    public void UpdateBankSiphonAmount(Banks bank, float amount)
    {

    }

    /// <summary>
    /// Update the bank siphon amount to meet with the current atm's output
    /// </summary>
    public static void UpdateSiphonAmount()
    {
        if (Manager.GetMoneyManager() != null)
        {
            Manager.GetMoneyManager().DoUpdateSiphonAmount();
        }
    }

    /// <summary>
    /// The siphon total is the sum of GetSiphonAmount over every registered ATM; an empty registry
    /// gives 0.
    /// </summary>
    public void DoUpdateSiphonAmount()
    {
        float siphon_amount = 0.0f;
        for (int i = 0; i < m_ATMList.Count; ++i)
        {
            siphon_amount += m_ATMList[i].GetSiphonAmount();
        }
        SetBankSiphonTotal(siphon_amount);
    }

    // Update is called once per frame
    public void Update()
    {
        // Remote clients skip the payout, since the server applies it and syncs the result.
        // Nothing accrues while the game is paused.
        if (!SrNetworkManager.RemoteClient && !Manager.IsPaused())
        {
            DoSiphon();
        }
    }

    float m_Timer = 0.0f;
    void DoSiphon()
    {
        m_Timer += Time.deltaTime;
        if (m_Timer > m_UpdateInterval)
        {
            // Subtracting the interval instead of zeroing the timer keeps the remainder. With a
            // rate of 2 per second, each payout adds 2 × 5 = 10. A long frame still pays only once
            // and carries the rest into the next frame.
            m_Timer -= m_UpdateInterval;

            SetCurrentFunds(m_PlayersCurrentFunds + m_CurrentBankSiphonTotal * m_UpdateInterval);
        }
    }

    public enum Banks
    {
        NotAssigned = 0,

        IndustrialDistrict_1,
        IndustrialDistrict_2,
        IndustrialDistrict_3,

        RedLightDistrict_1,
        RedLightDistrict_2,
        RedLightDistrict_3,

        GridDistrict_1,
        GridDistrict_2,
        GridDistrict_3,

        CBDDistrict_1,
        CBDDistrict_2,
        CBDDistrict_3,

        AfluentDistrict_1,
        AfluentDistrict_2,
        AfluentDistrict_3
    }

    //atm's entered here so that we know how much siphon money to provide to the player;
    static List<ATM> m_ATMList = new List<ATM>();

    public static void AddATMToList(ATM atm)
    {
        // A repeated ID is logged and not added, but the icons and the siphon total are refreshed
        // either way once a manager exists.
        if (ATMListContainsID(atm.m_ID))
        {
            Debug.LogError("ATM with ID: " + atm.m_ID + " has already been initialised", atm);
        }
        else
        {
            m_ATMList.Add(atm);
        }

        var moneyManager = Manager.GetMoneyManager();
        if (moneyManager != null)
        {
            moneyManager.DoUpdateATMIcons();
            moneyManager.DoUpdateSiphonAmount();
        }
    }

    static bool ATMListContainsID(int id)
    {
        int size = m_ATMList.Count;
        for(int i = 0; i < size; ++i)
        {
            if (m_ATMList[i].m_ID == id)
                return true;
        }
        return false;
    }

    public static void UpdateATMIcons()
    {
        if (Manager.GetMoneyManager() != null)
        {
            Manager.GetMoneyManager().DoUpdateATMIcons();
        }
    }

    void DoUpdateATMIcons()
    {
        int size = m_ATMList.Count;
        for (int i = 0; i < size; ++i)
        {
            //if we are destroyed something really bad has happened
            m_ATMList[i].UpdateIcon();
        }
    }

    public List<ATM> AllAtmsInDistrict(District district = District.NONE)
    {
        if (district == District.NONE)
        {
            // Returns the shared static list itself, not a copy, so changes to the result change
            // the registry. A district filter returns a new list.
            return m_ATMList;
        }
        else
        {
            // District info
            var query = from atm in m_ATMList
                        where TileMap.Get().GetDistrict(atm.transform.position) == district
                        select atm;
            // Convert to list
            return query.ToList();
        }
    }

    public bool AllAtmsHacked(District district = District.NONE)
    {
        List<ATM> allAtms = AllAtmsInDistrict(district);
        // Enumerable.All is true for an empty set, so a district with no ATMs is explicitly
        // treated as not all hacked.
        if (allAtms.Count == 0) return false;
        // Return
        return allAtms.All(atm => atm.m_IsHacked);
    }

    public int GetDistrictATMCount(District d)
    {
        int atmCount = 0;
        for (int i = 0; i < m_ATMList.Count; ++i)
        {
 		    // Each ATM's district is looked up from its position on every call.
 		    if (d == TileMap.Get().GetDistrict(m_ATMList[i].transform.position))
                atmCount++;
        }
        return atmCount;
    }

    public int GetHackedDistrictATMCount(District d)
    {
        int atmCount = 0;
        for (int i = 0; i < m_ATMList.Count; ++i)
        {
            if (m_ATMList[i].m_IsHacked &&
                d == TileMap.Get().GetDistrict(m_ATMList[i].transform.position))
                atmCount++;
        }
        return atmCount;
    }

  
    public void OnReset(int pass, bool lastPass)
    {
        // Only the first reset pass restores the default snapshot; later passes, and a manager
        // without a snapshot, do nothing.
        if (pass == 0 &&
            m_DefaultState != null)
        {
            FromSave(m_DefaultState);
        }
    }

    /// <summary>
    /// Only these four districts have a per-district achievement; any other district counts only
    /// toward the whole-game one.
    /// </summary>
    public static readonly Dictionary<District, Achievement> DistrictToAchievement
    = new Dictionary<District, Achievement> {
        { District.RedLight, Achievement.ALL_ATMS_DOWNTOWN },
        { District.Grid, Achievement.ALL_ATMS_GRID },
        { District.Industrial, Achievement.ALL_ATMS_INDUSTRIAL },
        { District.CBD, Achievement.ALL_ATMS_CBD },
    };

    public void AwardAchievements()
    {
        foreach (var item in DistrictToAchievement)
        {
            if (AllAtmsHacked(item.Key))
            {
                Manager.GetAchievements().UnlockAchievement(item.Value);
            }
        }
        if (AllAtmsHacked())
        {
            Manager.GetAchievements().UnlockAchievement(Achievement.ALL_ATMS_GAME);
        }
    }

    public void AwardAchievements(District district)
    {
        // A district without an entry skips its own achievement but still leads to the all-ATMs
        // check.
        if (DistrictToAchievement.ContainsKey(district))
        {
            if (AllAtmsHacked(district))
            {
                Manager.GetAchievements().UnlockAchievement(DistrictToAchievement[district]);
            }
        }
        if (AllAtmsHacked())
        {
            Manager.GetAchievements().UnlockAchievement(Achievement.ALL_ATMS_GAME);
        }
    }

    public void StartHost()
    {
        // The spawned copy registers itself with this manager from its own Start through
        // AssignMoneyManagerNetworkedObj.
        var mmn = CreateMoneyManagerNetworked();
    }

    public static string GetExpenseText()
    {
        var moneyManager = Manager.GetMoneyManager();
        var cost_text = "";

        // Formats the localised research-cost string with the current culture, using 0 when no
        // money manager exists.
        cost_text = string.Format(TextManager.Get().CurrentCultureInfo,
                                  TextManager.GetLoc("R_AND_D_COST", true, false),
                                  moneyManager != null ? Manager.GetItemManager().CurrentResearchCost : 0.0f);
        return cost_text;
    }

    public static string GetIncomeText()
    {
        var moneyManager = Manager.GetMoneyManager();
        var cost_text = "";

        // Shows the current siphon total in the localised string, or 0 when no money manager
        // exists.
        cost_text = string.Format(TextManager.Get().CurrentCultureInfo, 
                                  TextManager.GetLoc("ATM_SIPHON", true, false),
                                  moneyManager != null ? moneyManager.CurrentBankSiphonTotal : 0.0f);
        return cost_text;
    }



    [System.Serializable]
    public class SaveMoneyManager
    {
        public float m_PlayersCurrentFunds;
        public List<int> m_HackedATMs;
        
        public SaveMoneyManager() { }

        public SaveMoneyManager(MoneyManager manager)
        {
            m_PlayersCurrentFunds = manager.m_PlayersCurrentFunds;
            m_HackedATMs = new List<int>();
            // Only hacked ATMs in the static registry are recorded, by ID, and FromSave matches
            // these IDs against the ATMs in the scene.
            for (int i = 0; i < MoneyManager.m_ATMList.Count; ++i)
            {
                if (MoneyManager.m_ATMList[i].m_IsHacked)
                {
                    m_HackedATMs.Add(MoneyManager.m_ATMList[i].m_ID);
                }
            }
        }
    }
}
