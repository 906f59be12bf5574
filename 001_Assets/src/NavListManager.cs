using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs queued path-scoring requests one at a time, with a bounded amount of scoring work per
/// frame.
/// </summary>
public class NavListManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the last instance to wake wins and Get returns null before any instance has
	/// woken.
	/// </summary>
	private static NavListManager _instance;

	private Queue<IDeferNavItem> m_DeferredNavs = new Queue<IDeferNavItem>();

    private IDeferNavItem m_LastItem;
    private UID m_LastUID;

    private bool m_ValidPos;
    private Vector3 m_LastPos;

    private UnityEngine.NavMeshAgent m_NavMeshAgent;

    public static NavListManager Get()
    {
        return _instance;
    }

    void Awake()
    {
        _instance = this;
    }

    void Start()
    {
        m_NavMeshAgent = transform.GetComponent<UnityEngine.NavMeshAgent>();
    }

    /// <summary>
    /// Sums the segment lengths of a polyline, for example (0,0,0),(3,4,0),(3,4,12) gives 5 + 12 =
    /// 17. Fewer than two points gives 0.
    /// </summary>
    public static float CalcLength(Vector3[] _data, Color _debugCol)
    {
        // Calculate the total length
        float total = 0.0f;

        for (int i = 1; i < _data.Length; ++i)
        {
            total += (_data[i] - _data[i - 1]).magnitude;
            VelleZo.DrawLineP(_data[i], _data[i - 1], _debugCol, DebugLineType.NavListManager);
        }

        return total;
    }

    /// <summary>
    /// Unlike the array overload, this one reads element 0 before the loop, so an empty list throws
    /// instead of returning 0.
    /// </summary>
    public static float CalcLength(List<GraphNode> _data, Color _debugCol)
    {
        // Calculate the total length
        float total = 0.0f;
        Vector3 lastPos = _data[0].transform.position;

        for (int i = 1; i < _data.Count; ++i)
        {
            Vector3 pos = _data[i].transform.position;
            total += (pos - lastPos).magnitude;
            VelleZo.DrawLineP(lastPos, pos, _debugCol, DebugLineType.NavListManager);
            lastPos = pos;
        }

        return total;
    }

    /// <summary>
    /// Adds a deferred navigation request
    /// </summary>
    /// <param name="_startNode">The start node of the path</param>
    /// <param name="uids">This is the items the ai needs to attain</param>
    /// <param name="_evalCallback">The callback function that evaluates each item with its path</param>
    /// <param name="_bestFound">Called when the ai has finished, best uid in the list is added</param>
    /// <param name="_debugCol">Color to debug as</param>
    /// <returns>A reference to the queued item</returns>
    public IDeferNavItem AddDefferredNavGN(GraphNode _startNode, List<UID> uids, EvalUIDWithPathGN _evalCallback, BestFound _bestFound,
        Color _debugCol)
    {
        IDeferNavItem deferedNavItem = new DeferNavItemGN(_startNode, uids, _evalCallback, _bestFound, _debugCol);
        m_DeferredNavs.Enqueue(deferedNavItem);
        return deferedNavItem;
    }                        
                                
    public IDeferNavItem AddDefferredNavIP(GraphNode _startNode, List<InvestigationPoint> uids, EvalUIDWithPathIP _evalCallback, BestFoundIP _bestFound,
        Color _debugCol)
    {
        IDeferNavItem deferedNavItem = new DeferNavItemIP(_startNode, uids, _evalCallback, _bestFound, _debugCol);
        m_DeferredNavs.Enqueue(deferedNavItem);
        return deferedNavItem;
    }

    /// <summary>
    /// Uses A* for deferred navigation
    /// </summary>
    /// <param name="_startPos">Start position of the nav</param>
    /// <param name="uids">This is the items the ai needs to attain</param>
    /// <param name="_evalCallback">This is the path length eval and the thing that will actually get the data</param>
    /// <param name="_bestFound">Called when the ai has finished, best uid in the list is added</param>
    /// <param name="_debugCol">Debug Color if in debug mode</param>
    public IDeferNavItem AddDefferredNavUID(Vector3 _startPos, List<UID> uids, EvalUIDWithPath _evalCallback, BestFound _bestFound,
        Color _debugCol, bool _actuallyNav)
    {
        IDeferNavItem deferedNavItem = new DeferNavItemUID(_startPos, uids, _evalCallback, _bestFound, _debugCol, _actuallyNav);
        m_DeferredNavs.Enqueue(deferedNavItem);
        return deferedNavItem;
    }

    /// <summary>
    /// Uses A* for deferred navigation
    /// </summary>
    /// <param name="_startPos">Start position of the nav</param>
    /// <param name="poss">This is the items the ai needs to attain</param>
    /// <param name="_evalCallback">This is the path length eval and the thing that will actually get the data</param>
    /// <param name="_bestFound">Called when the ai has finished, best uid in the list is added</param>
    /// <param name="_debugCol">Debug Color if in debug mode</param>
    public IDeferNavItem AddDefferredNavPos(Vector3 _startPos, List<Vector3> poss, EvalPosWithPath _evalCallback, BestFoundPos _bestFound,
        Color _debugCol, bool _actuallyNav)
    {
        IDeferNavItem deferedNavItem = new DeferNavItemPos(_startPos, poss, _evalCallback, _bestFound, _debugCol, _actuallyNav);
        m_DeferredNavs.Enqueue(deferedNavItem);
        return deferedNavItem;
    }

    /// <summary>
    /// Advances the current request, and moves to the next queued one when the current request has
    /// no item left. A freshly dequeued request's NextItem result is ignored, so an empty request
    /// is only dropped on a later call.
    /// </summary>
    void NextNavItem()
    {
        // if we have no next item, least from this or get the next item
        if (m_LastItem == null || !m_LastItem.NextItem(m_NavMeshAgent))
        {
            // load the next item of this failed 
            if ( m_DeferredNavs.Count > 0)
            {
                m_LastItem = m_DeferredNavs.Dequeue();
                m_LastItem.NextItem(m_NavMeshAgent);
            }
            else
            {
                m_LastItem = null;
            }
        }
        // else no more items to be nav'ed so we are done
    }

    // returns true if it should be called again in the same frame
    private bool UpdateDeferredNav()
    {
        // if we have no item just finish
        if (m_LastItem == null)
        {
            // With nothing active, this tries to dequeue and then asks to run again. An empty
            // queue still returns true, so Update's cap is what ends the loop.
            NextNavItem();
            return true;
        }

        // else its alive
        if (m_LastItem.ScoreItem(m_NavMeshAgent))
        {
            NextNavItem();
            return true;
        }
        // else it is still scoring
        return false;
    }

    void Update()
    {
        // The count check runs after the increment, so up to 12 calls to UpdateDeferredNav can
        // happen in one frame.
        const int c_count = 10;

	    var count = 0;
        while(UpdateDeferredNav())
        {
	        ++count;
	        if (count > c_count)
	        {
		        break;
	        }
        }       
    }
}
