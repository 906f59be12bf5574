/*
 * Displays a tutorial tooltip with a hand pointer that follows a target through the UIFollower
 * base, and moves it so it stays on screen and clear of the agent HUDs. Each ShowPointer overload
 * first sets the tip's text and sprite through SetContent, then hands the target and offsets to
 * FollowObject. On every FollowTarget step, if the tip is off screen or overlaps an active HUD,
 * SelectPointer tries the other pivot and pointer pairs and keeps the best one. The overloads that
 * take a text function keep it in m_TextFunc so the text can be rebuilt when the language changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

// Responds to a range of tutorial message requests.
// Also manages hand pointer and tooltip handling
public class TutorialPointerEx : UIFollower
{
    
    [Tooltip("The content of the tooltip")]
    public RectTransform m_TipParent;
    /// <summary>
    /// Each entry pairs a pivot for this RectTransform with a pointer graphic. The first entry is
    /// the default, and only the current entry's pointer is kept active.
    /// </summary>
    [Tooltip("Alternative pointers and pivots for positioning.")]
    public PositionInfo[] m_Pointers;    
    public GameObject m_PointerText;
    public Image m_Image;

    /// <summary>
    /// Filled on first use by PointerText.
    /// </summary>
    protected Text m_PointerTextComponent;
    protected RectTransform m_CurrentPointer;
    protected RectTransform m_ThisRectTransform;
    /// <summary>
    /// The overloads that take a function set this, and the string and sprite-only overloads clear
    /// it, so a language change rewrites only text that came from a function.
    /// </summary>
    private System.Func<string> m_TextFunc;
    /// <summary>
    /// Starts empty so GetUnwantedCoverage sums nothing until RegisterUiItemsToAvoid fills it on
    /// enable.
    /// </summary>
    protected RectTransform[] m_Avoided = new RectTransform[0];

    private Text PointerText
    {
        get
        {
            if(m_PointerTextComponent != null)
            {
                return m_PointerTextComponent;
            }
            else
            {
                // Includes inactive children, because SetContent may have hidden m_PointerText.
                return m_PointerTextComponent = m_PointerText.GetComponentInChildren<Text>(true);
            }
        }
    }

    private void Awake()
    {
        m_ThisRectTransform = GetComponent<RectTransform>();
    }


    protected override void TrackerOnEnable()
    {
        // The HUD list is rebuilt on each enable, so it holds the HUDs that exist at that moment.
        RegisterUiItemsToAvoid();

        if(m_Pointers.Length > 0)
        {
            // Every enable goes back to the first pivot and pointer, dropping any placement chosen
            // before.
            SetCurrentPointer(m_Pointers[0]); // Set default pointer
        }
        
        TextManager.LanguageChangedEvent += OnLanguageChanged;

        base.TrackerOnEnable();
    }

    protected override void TrackerOnDisable()
    {
        base.TrackerOnDisable();
        // Matches the subscription in TrackerOnEnable so the event stops reaching a disabled
        // pointer.
        TextManager.LanguageChangedEvent -= OnLanguageChanged;
    }

    private void OnLanguageChanged()
    {
        if(m_TextFunc != null)
        {
            PointerText.text = m_TextFunc();
        }
    }

    private void RegisterUiItemsToAvoid()
    {
        var agentHuds = Manager.GetUIManager().AgentsHudUi.GetComponentsInChildren<AgentHudUi>();
        var huds = agentHuds.Select(x => x.GetComponent<RectTransform>());
        m_Avoided = huds.ToArray();
    }

    private bool ToolTipVisible()
    {
        return m_TipParent.RectOnScreen(UiCamera);
    }

    // Show the pointer and tool tip at the target Transform.
    public void ShowPointer(string text, Sprite sprite, Transform target, Vector2 screenSpaceOffset = default(Vector2), Vector3 worldSpaceOffset = default(Vector3))
    {
        m_TextFunc = null;

        SetContent(text, sprite);
        FollowObject(target, screenSpaceOffset, worldSpaceOffset);
    }
    public void ShowPointer(System.Func<string> textFunc, Sprite sprite, Transform target, Vector2 screenSpaceOffset = default(Vector2), Vector3 worldSpaceOffset = default(Vector3))
    {
        m_TextFunc = textFunc;
        // The function is called once here and again on each language change.
        SetContent(m_TextFunc(), sprite);
        FollowObject(target, screenSpaceOffset, worldSpaceOffset);
    }
    public void ShowPointerAtRect(System.Func<string> textFunc, Sprite sprite, RectTransform targetRect, Vector2 screenSpaceOffset = default(Vector2))
    {
        ShowPointer(textFunc, sprite, targetRect, screenSpaceOffset, GetCenterOffset(targetRect));
    }

    public static Vector2 GetCenterOffset(RectTransform rectTransform)
    {
        var rect = rectTransform.GetWorldRect();
        // Offset from the pivot to the rect's centre. For a pivot of (0, 1) and a world rect of
        // 200 by 100, this gives (0.5 × 200, −0.5 × 100) = (100, −50). ShowPointerAtRect passes it
        // as the world-space offset, with z set to 0.
        return new Vector2((0.5f - rectTransform.pivot.x) * rect.width, (0.5f - rectTransform.pivot.y) * rect.height);
    }


    // Show the pointer and tool tip at the target.
    public void ShowPointer(string text, Sprite sprite, GameObject targetObject, Vector2 screenSpaceOffset = default(Vector2), Vector3 worldSpaceOffset = default(Vector3))
    {
        m_TextFunc = null;
        SetContent(text, sprite);
        FollowObject(targetObject.transform, screenSpaceOffset, worldSpaceOffset);
    }
    public void ShowPointer(System.Func<string> textFunc, Sprite sprite, GameObject targetObject, Vector2 screenSpaceOffset = default(Vector2), Vector3 worldSpaceOffset = default(Vector3))
    {
        m_TextFunc = textFunc;
        SetContent(m_TextFunc(), sprite);
        FollowObject(targetObject.transform, screenSpaceOffset, worldSpaceOffset);
    }

    // Show the pointer and tool tip at a screen location.
    public void ShowPointer(string text, Sprite sprite, Vector2 screenSpaceOffset = default(Vector2), Vector3 worldSpaceOffset = default(Vector3))
    {
        m_TextFunc = null;
        ShowPointer(text, sprite, (Transform)null, screenSpaceOffset, worldSpaceOffset);
    }
    public void ShowPointer(System.Func<string> textFunc, Sprite sprite, Vector2 screenSpaceOffset = default(Vector2), Vector3 worldSpaceOffset = default(Vector3))
    {
        m_TextFunc = textFunc;
        ShowPointer(m_TextFunc(), sprite, (Transform)null, screenSpaceOffset, worldSpaceOffset);
    }

    // Show the pointer and tool tip at the target.
    public void ShowPointer(Sprite sprite, Transform target, Vector2 screenSpaceOffset = default(Vector2), Vector3 worldSpaceOffset = default(Vector3))
    {
        m_TextFunc = null;
        // A null text hides the text object, so the tip shows only when the sprite is non-null.
        SetContent(null, sprite);
        FollowObject(target, screenSpaceOffset, worldSpaceOffset);
    }
    public void ShowPointerAtRect(Sprite sprite, RectTransform target, Vector2 screenSpaceOffset = default(Vector2))
    {
        ShowPointer(sprite, target, screenSpaceOffset, GetCenterOffset(target));
    }

    // Show the pointer and tool tip at the target.
    public void ShowPointer(Sprite sprite, GameObject targetObject, Vector2 screenSpaceOffset = default(Vector2), Vector3 worldSpaceOffset = default(Vector3))
    {
        m_TextFunc = null;
        SetContent(null, sprite);
        FollowObject(targetObject.transform, screenSpaceOffset, worldSpaceOffset);
    }

    // Brings the pointer in front of its siblings.
    public void MoveToTop()
    {
        transform.SetAsLastSibling();
    }

    // Sets the content of the pop-up tool-tip.
    private void SetContent(string text, Sprite sprite)
    {
        PointerText.text = text;
        m_PointerText.gameObject.SetActive(!string.IsNullOrEmpty(PointerText.text));

        m_Image.sprite = sprite;
        m_Image.gameObject.SetActive(m_Image.sprite != null);

        // The whole tip is hidden when both the text and the sprite are empty.
        m_TipParent.gameObject.SetActive(sprite != null || !string.IsNullOrEmpty(text));
    }

    // Tries to follow a target item.
    protected override bool FollowTarget()
    {
        var result = base.FollowTarget();

        // Placement is checked again only when the base follow succeeded and there are
        // alternatives to try.
        if(result && m_Pointers.Length > 0)
        {
            var tooltipVisible = ToolTipVisible();
            var currentUnwantedCoverage = GetUnwantedCoverage();

            if(!tooltipVisible || currentUnwantedCoverage > 0)
            {
                // When the tip is off screen, float.MaxValue lets any on-screen alternative win.
                // Otherwise an alternative must have strictly lower coverage. For example, with
                // current coverage 0.3 and alternatives at 0.5 and 0.1, the 0.1 entry is chosen.
                SelectPointer(tooltipVisible ? currentUnwantedCoverage : float.MaxValue);
            }
        }

        return result;
    }

    protected float GetUnwantedCoverage()
    {
        var result = 0f;
        for(int i = 0; i < m_Avoided.Length; i++)
        {
            var hud = m_Avoided[i];
            // HUDs that are inactive in the hierarchy add nothing. The total is summed over all
            // HUDs, so it can be larger than the value for any single HUD.
            result += hud.gameObject.activeInHierarchy ? m_TipParent.IntersectionAreaPct(hud) : 0;
        }
        return result;
    }

    private void SelectPointer(float currentUnwantedCoverage)
    {
        // Saved so the original pivot can be restored when no alternative is better.
        var originalPivot = m_ThisRectTransform.pivot;
        var bestCoverage = currentUnwantedCoverage;
        PositionInfo bestPointer = null;

        foreach(var info in m_Pointers)
        {
            // The current pointer is skipped because FollowTarget has just measured it.
            if(info.m_Pointer != m_CurrentPointer)
            {
                m_ThisRectTransform.pivot = info.m_Pivot;

                // Repositions using the trial pivot so the tip rect is measured where it would
                // land. The return value is ignored.
                base.FollowTarget();
                if(ToolTipVisible())
                {
                    var coverage = GetUnwantedCoverage();
                    // The first alternative in array order with zero coverage is taken at once,
                    // and later entries are not tried.
                    if(coverage == 0)
                    {
                        SetCurrentPointer(info);
                        return;
                    }
                    else if(coverage < bestCoverage)
                    {
                        bestCoverage = coverage;
                        bestPointer = info;
                    }
                }
            }
        }

        if(bestPointer != null)
        {
            SetCurrentPointer(bestPointer);
        }
        else
        {
            m_ThisRectTransform.pivot = originalPivot;
        }
    }

    private void SetCurrentPointer(PositionInfo positionInfo)
    {
        m_CurrentPointer = positionInfo.m_Pointer;
        m_ThisRectTransform.pivot = positionInfo.m_Pivot;

        foreach(var info in m_Pointers)
        {
            // Activates only the pointer of the chosen entry and deactivates the rest.
            info.m_Pointer.gameObject.SetActive(m_CurrentPointer == info.m_Pointer);
        }
    }

    [System.Serializable]
    public class PositionInfo
    {
        public Vector2 m_Pivot;
        public RectTransform m_Pointer;
    }
}
