using UnityEngine;

/// <summary>
/// UI button with timer functionality.
/// </summary>
public class UIBtnTimer : UIBtn
{
    public UISprite m_Sprite;
    private UISprite m_TimerSprite;
    private string m_IdleSprite;
    private string m_OverSprite;
    private string m_DisabledSprite;

    /// <summary>
    /// Awake function initialises sprite values.
    /// </summary>
    void Awake()
    {
        // Runs before CreateTimerSprite, so the copied timer sprite starts with the idle sprite
        // name before it is changed.
        SetSprites("testBtnRed", "testBtnYellow", "testBtnGrey");
        CreateTimerSprite();
        SetTimePercentage(0);
    }

    /// <summary>
    /// Set the values of the three types of sprites.
    /// </summary>
    /// <param name="idleSprite">idle sprite</param>
    /// <param name="overSprite">over sprite</param>
    /// <param name="disabledSprite">disabled sprite</param>
    public void SetSprites(string idleSprite, string overSprite, string disabledSprite)
    {
        // An empty string keeps the previous name, so callers can change only some of the three.
        m_IdleSprite = idleSprite != string.Empty ? idleSprite : m_IdleSprite;
        m_OverSprite = overSprite != string.Empty ? overSprite : m_OverSprite;
        m_DisabledSprite = disabledSprite != string.Empty ? disabledSprite : m_DisabledSprite;

        UpdateSprite(m_IdleSprite);
    }

    /// <summary>
    /// Set the timer fill.
    /// </summary>
    /// <param name="t">the normalized filling value of the timer</param>
    public void SetTimePercentage(float t)
    {
        t = Mathf.Clamp01(t);
        m_TimerSprite.fillAmount = t;
        // The button is clickable only while the timer is empty; any partial or full fill disables
        // it.
        if (t == 0.0f)
            SetEnabled(true);
        else
            SetEnabled(false);
    }

    /// <summary>
    /// Update the visible sprite.
    /// </summary>
    private void UpdateSprite(string spriteName)
    {
        // Sprite changes are skipped while disabled, so hover does not alter a cooling button.
        if (IsEnabled())
            m_Sprite.spriteName = spriteName;
    }

    /// <summary>
    /// Create the timer sprite.
    /// </summary>
    private void CreateTimerSprite()
    {
        // The copy sits one depth above the button and fills radially over it to show the
        // remaining cooldown.
        m_TimerSprite = Object.Instantiate(m_Sprite) as UISprite;
        m_TimerSprite.transform.parent = m_Sprite.transform.parent;
        m_TimerSprite.transform.position = m_Sprite.transform.position;
        m_TimerSprite.transform.rotation = m_Sprite.transform.rotation;
        m_TimerSprite.transform.localScale = m_Sprite.transform.localScale;
        m_TimerSprite.type = UISprite.Type.Filled;
        m_TimerSprite.fillDirection = UISprite.FillDirection.Radial360;
        m_TimerSprite.fillAmount = 0;
        m_TimerSprite.depth = m_Sprite.depth + 1;
        m_TimerSprite.spriteName = m_DisabledSprite;
        // Added to m_Sprites so Show, Hide and grey-out also affect the overlay.
        m_Sprites.Add(m_TimerSprite);
    }    

    /// <summary>
    /// OnPress event function for button sprites.
    /// </summary>
    /// <param name="pressed">button is pressed</param>
    public new void OnPress(bool pressed)
    {
        base.OnPress(pressed);

        if (pressed && IsEnabled())
            UpdateSprite(m_IdleSprite);
    }

    /// <summary>
    /// Is cursor over the button.
    /// </summary>
    /// <param name="isOver">state</param>
    public new void OnHover(bool isOver)
    {
        if (isOver)
            UpdateSprite(m_OverSprite);
        else
            UpdateSprite(m_IdleSprite);
    }

    /// <summary>
    /// Only allows enabling while the timer is empty or full.
    /// </summary>
    public override void SetEnabled(bool val)
    {
        // A partly filled timer forces the collider off whatever is asked, so callers cannot
        // enable a button mid-cooldown.
        if (m_TimerSprite.fillAmount == 0 || m_TimerSprite.fillAmount == 1)
            base.SetEnabled(val);
        else
            base.SetEnabled(false);
    }

    /// <summary>
    /// Enable the Monobehaviour.
    /// </summary>
    void OnEnable()
    { }
}
