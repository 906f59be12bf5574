/*
 * Shows a tooltip panel that follows the mouse every frame and, if m_AutoPivotAdjust is set, tries
 * the other corner pivots to keep its rect on screen. Callers give text and an optional sprite,
 * shown at once or after a delay while the text and image children stay hidden. Hide deactivates
 * the whole object. While enabled, it follows the main menu's enable event to switch the canvas
 * sorting override.
 */
using System.Collections;
using System.Linq;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.UI;

public class ToolTipUi : MonoBehaviour
{
    protected Text m_PointerTextComponent;
    public GameObject m_ToolTipText;
    public Image m_ToolTipImage;
    protected bool m_MenuPointer;

    protected Canvas m_Canvas;
    protected Vector3 m_Position = Vector3.zero;

    [Tooltip("If true then pivot point will be adjusted so that entire rect stays visible if possible")]
    public bool m_AutoPivotAdjust;

    /// <summary>
    /// Corner pivots that SelectPivot tries in this order.
    /// </summary>
    protected Vector2[] m_Pivots =
    {
        new Vector2( 0f,  0f),
        new Vector2( 0f,  1f),
        new Vector2( 1f,  0f),
        new Vector2( 1f,  1f)
    };

    private static MainMenuUi MainMenuUi { get { return Manager.GetUIManager().GetMainMenuUi(); } }
    private RectTransform RectTransform { get { return GetComponent<RectTransform>(); } }
    private Camera UiCamera { get { return Manager.GetUIManager().UiCanvasManager.Camera; } }

    void Awake()
    {
        m_Canvas= GetComponent<Canvas>();
    }

    void OnEnable()
    {
        m_MenuPointer = MainMenuUi.IsVisible();
        OnMainMenuEnabled(m_MenuPointer);

        MainMenuUi.MenuEnabled += OnMainMenuEnabled;
    }

    void OnDisable()
    {
        if (!Manager.ApplicationQuitting)
        {
            MainMenuUi.MenuEnabled -= OnMainMenuEnabled;
        }
    }

    public void OverrideSortOrder(bool overrideSortOrder)
    {
        if (m_Canvas)
        {
            m_Canvas.overrideSorting = overrideSortOrder;
        }
    }

    /// <summary>
    /// While the menu is visible, the override follows whether the menu was visible at OnEnable;
    /// otherwise it is always on.
    /// </summary>
    void OnMainMenuEnabled(bool menuPanelEnabled)
    {
        if (menuPanelEnabled)
            OverrideSortOrder(m_MenuPointer);
        else
            OverrideSortOrder(true);
    }

    Text ToolTipText
    {
        get
        {
            if (m_PointerTextComponent != null)
            {
                return m_PointerTextComponent;
            }

            // Cached on first use; inactive children are searched because HideUiComponents may
            // have hidden the text object.
            m_PointerTextComponent = m_ToolTipText.GetComponentInChildren<Text>(true);
            return m_PointerTextComponent;
        }
    }

    private void Update()
    {
        SetPosition();

        if (m_AutoPivotAdjust && !RectTransform.RectOnScreen(UiCamera))
        {
            SelectPivot();
        }
    }

    private void SetPosition()
    {
        m_Position = UiCamera.ScreenToWorldPoint(Input.mousePosition);
        // Input.mousePosition has z 0, so the converted point would sit at the camera's depth; the
        // parent's z keeps the tooltip in its plane.
        m_Position.z = transform.parent.position.z;
        transform.position = m_Position;
    }

    private void SelectPivot()
    {
        var current = RectTransform.pivot;

        // Each pivot shifts the rect around the same point, so the position is recomputed before
        // testing; the first pivot that fits is kept.
        foreach (var p in m_Pivots.Where(p => p != current))
        {
            RectTransform.pivot = p;
            SetPosition();

            if (RectTransform.RectOnScreen(UiCamera))
            {
                return;
            }
        }

        // No pivot fits, so the original is restored.
        RectTransform.pivot = current;
    }

    public bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public void ShowToolTip(string text, Sprite sprite, float delay = 0.4f)
    {
        gameObject.SetActive(true);

        ToolTipText.text = text;
        m_ToolTipImage.sprite = sprite;

        // A zero or negative delay shows the tooltip at once.
        if (delay <= 0)
        {
            Show();
        }
        else
        {
            StartCoroutine(DelayedShowCoroutine(delay));
        }
    }

    private IEnumerator DelayedShowCoroutine(float delay)
    {
        HideUiComponents();

        yield return this.WaitForSeconds(delay, true);

        Show();
    }

    public void ShowToolTip(string text, float delay = 0.4f)
    {
        ShowToolTip(text, null, delay);
    }

    private void Show()
    {
        // An empty text or a null sprite leaves that part hidden, so the text-only overload shows
        // no image.
        m_ToolTipText.gameObject.SetActive(!string.IsNullOrEmpty(ToolTipText.text));
        m_ToolTipImage.gameObject.SetActive(m_ToolTipImage.sprite != null);

        // Raw screen coordinates; the next Update replaces them with the camera-converted point.
        transform.position = Input.mousePosition;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void HideUiComponents()
    {
        m_ToolTipText.SetActive(false);
        m_ToolTipImage.gameObject.SetActive(false);
    }
}
