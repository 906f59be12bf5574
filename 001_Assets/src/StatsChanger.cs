using UnityEngine;

/// <summary>
/// One entry of a changer: the need it changes and the amount added to it, with the result clamped
/// to the range 0 to 1.
/// </summary>
[System.Serializable]
[RequireComponent(typeof(UID))]
public class StatChange
{

      [SerializeField]
      public ChangingStats m_StatThatChanges;
      /// <summary>
      ///  stats are from 0 to 1, so a change of 1 fully replenishes
      /// </summary>
      [Tooltip(" stats are from 0 to 1, so a change of 1 fully replenishes")]
      [SerializeField]
      public float m_Change;
}
/// <summary>
/// A world object that adds fixed amounts to a character's needs and applies its cost to their
/// cash. AI characters score it with Evaluate before using it.
/// </summary>
public class StatsChanger : MonoBehaviour
{
    /// <summary>
    ///  charge if any for using it, +ve means they pay you, atm? / job?
    /// </summary>
    [Tooltip(" charge if any for using it, +ve means they pay you, atm? / job?")]
    [SerializeField]
    public float m_Cost;
    [SerializeField]
    public StatChange[] m_Stats;
    /// <summary>
    ///  if this is not empty it will be used to evaluate if the BasicInteract should be used, but the actual effect will come from m_Stats
    /// </summary>
    [Tooltip(" if this is not empty it will be used to evaluate if the BasicInteract should be used, but the actual effect will come from m_Stats")]
    [SerializeField]
    public StatChange[] m_StatsForEvaluation;
   
    [Tooltip(" Range of valid respecitability ")]
    public float m_MinRespectability;
    public float m_MaxRespectability=1f;

    BasicInteractable m_BasicInteractable;
    
    public bool m_DebugMe;
    public bool m_IsSecure=false;
    void Start()
    {
        m_BasicInteractable = GetComponent<BasicInteractable>();
            if (GetComponent<UID>().m_Group != GroupID.StatsChanger)
            {
                Debug.LogError(" stats changer was not correfct group");
                GetComponent<UID>().SetGroup(GroupID.StatsChanger);
            }
        // A secure tile is checked once, at start. Objects on secure tiles always score 0.
        m_IsSecure = TileMap.Get().IsTileSecure(transform.position);

    }
    /// <summary>
    ///  an estimate so the ai can choose the best one. This should tally with ApplyStatsChanger  (will vary if the stat is maxed or if evalstats are used
    /// </summary>
    /// <param name="_cost"> we don't return as playerstats != statsbase  and here the cost is of charge</param>
    public float Evaluate(Stats _stat,uint filterStats, out float _cost)
    {
        float ret = 0;
        _cost = 0;
        // With the basic-interact debug option on, only objects flagged m_DebugMe are chosen, and
        // they always are.
        if (DebugOptions.Get().m_DebugBasicInteract)
        {
            if (m_DebugMe==false)
            {
                return 0;
            }
            return 10000;
        }
        if (m_BasicInteractable!=null && m_BasicInteractable.m_WorkerOfJob != null)
        {
            if (m_BasicInteractable.m_WorkerOfJob.IsUsable() == false)
            {
                return 0;
            }
        }
        // Characters whose respectability is outside the inclusive min to max range score 0.
        if (_stat.m_Respectability < m_MinRespectability ||
            _stat.m_Respectability > m_MaxRespectability)
        {
            return 0;
        }
        if (m_IsSecure)
        {
            return 0;
        }
        if (m_StatsForEvaluation!=null)
        {
            for (int i = 0; i < m_StatsForEvaluation.Length; i++)
            {
                // filterStats is a bitmask with bit n set for ChangingStats value n. A stat whose
                // bit is clear is ignored. This needs fewer than 32 stat values.
                if ((filterStats& ((uint)1)<<((int)m_StatsForEvaluation[i].m_StatThatChanges))==0)
                {
                    continue;
                }
                // Negative changes are ignored when scoring, so downsides do not lower the score.
                if (m_StatsForEvaluation[i].m_Change<0)
                {
                    continue;
                }
                float fromval = _stat.m_ChangingStats[(int)m_StatsForEvaluation[i].m_StatThatChanges];
                float toval = fromval + m_StatsForEvaluation[i].m_Change;
                toval = Mathf.Clamp(toval, 0, 1);
                // Only the change that fits under 1 counts. For example, from 0.8 with a change of
                // 0.5, 0.2 is scored.
                ret += toval - fromval;
            }
        }
        // m_Stats is scored only when there are no evaluation stats, and must then be non-null.
        if (m_StatsForEvaluation==null || m_StatsForEvaluation.Length==0)
        {
            for (int i = 0; i < m_Stats.Length; i++)
            {
                if ((filterStats& ((uint)1)<<((int)m_Stats[i].m_StatThatChanges))==0)
                {
                    continue;
                }
                if (m_Stats[i].m_Change < 0)
                {
                    continue;
                }
                float fromval = _stat.m_ChangingStats[(int)m_Stats[i].m_StatThatChanges];
                float toval = fromval + m_Stats[i].m_Change;
                toval = Mathf.Clamp(toval, 0, 1);
                ret += toval - fromval;
            }
        }
        // The cost is reported separately and never subtracted from the score.
        _cost = m_Cost;
        return ret;
    }
    /// <summary>
    ///  changes the stats of the characters    based on _stat
    /// </summary>
    public float ApplyStatsChanger(ref Stats _stat,AIEntity _ent)
    {
        float ret = 0;
        string log = "Stats Changer: ";
        if (m_Stats != null)
        {
            for (int i = 0; i < m_Stats.Length; i++)
            {
                // Every entry is applied, including negatives, with no filter. Each result is
                // clamped to the range 0 to 1.
                float fromval = _stat.m_ChangingStats[(int)m_Stats[i].m_StatThatChanges];
                float toval = fromval + m_Stats[i].m_Change;
                toval = Mathf.Clamp(toval, 0, 1);
                if (DebugOptions.ms_DebugEnabled  )
                {
                    log += m_Stats[i].m_StatThatChanges + " changed from "+ fromval +" to " + toval+" ";
                }
                _stat.m_ChangingStats[(int)m_Stats[i].m_StatThatChanges]=toval;
            }
        }
        // A positive cost adds cash and a negative cost takes it away. Cash is not clamped.
        _stat.m_Cash = _stat.m_Cash + m_Cost;
        if (DebugOptions.ms_DebugEnabled)
        {
            _ent.Log(log+" cash "+_stat.m_Cash);
        }

        // Always returns 0.
        return ret;
    }
}
