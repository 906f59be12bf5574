/*
 * One row of a key-remapping list, bound to a single KeyRemap: it shows the command's description
 * and the names of its key and modifier, and it has buttons to clear either one. Clicking the key
 * or modifier button does not capture input here; it calls the delegate the owning list assigned,
 * passing this row. Clearing writes KeyCode.None straight into the shared KeyRemap. UpdateUi
 * redraws labels and enabled state and runs on enable, on new data and on every ListItemUpdate, so
 * changes made by the callbacks appear.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class KeyboardMappingListElementUi : ListElementUi<KeyRemap>
{
    public Text m_Description;
    public PrefabButton m_ModifierButton;
    public PrefabButton m_KeyCodeButton;
    public PrefabButton m_ClearModifierMapping;
    public PrefabButton m_ClearKeyCodeButton;

    protected KeyRemap m_KeyRemap;
    /// <summary>
    /// Called with this row when the key button is clicked; if null, the click does nothing.
    /// </summary>
    protected Action<KeyboardMappingListElementUi> m_OnKeyCodeAction;
    protected Action<KeyboardMappingListElementUi> m_OnModifierAction;

    /// <summary>
    /// Label for both clear buttons; UpdateEnabledState blanks it when remapping is not allowed.
    /// </summary>
    private const string TitleClear = "X";

    public KeyRemap KeyRemap
    {
        get { return m_KeyRemap; }
    }

    public Action<KeyboardMappingListElementUi> OnKeyCodeAction
    {
        get { return m_OnKeyCodeAction; }
        set { m_OnKeyCodeAction = value; }
    }

    public Action<KeyboardMappingListElementUi> OnModifierAction
    {
        get { return m_OnModifierAction; }
        set { m_OnModifierAction = value; }
    }

    public Button.ButtonClickedEvent ModifierButtonClickEvent
    {
        get { return m_ModifierButton.Button.onClick; }
    }

    public Button.ButtonClickedEvent KeyCodeButtonClickEvent
    {
        get { return m_KeyCodeButton.Button.onClick; }
    }

    private string KeyCodeText
    {
        // Empty until SetListElementData assigns a remap.
        get { return m_KeyRemap != null ? KeyRemapper.GetKeyName(m_KeyRemap.m_Key) : string.Empty; }
    }

    private string ModiferText
    {
        get { return m_KeyRemap != null ? KeyRemapper.GetKeyName(m_KeyRemap.m_Modifier) : string.Empty; }
    }

    private string DescriptionText
    {
        get
        {
            if (m_KeyRemap == null)
                return string.Empty;
            
            // Abilities take their display name from the ability data; any other command uses the
            // key "KEY_COMMAND_" plus its ID, e.g. ID 5 gives "KEY_COMMAND_5".
            int ability = KeyRemapper.GetAbilityId(m_KeyRemap);
            if(ability != -1)
                return Ability.AbilityData.AbilityName(ability);

            var textManagerKey = "KEY_COMMAND_" + m_KeyRemap.m_ID;
            return TextManager.GetLoc(textManagerKey);
        }
    }

    public override void OnListItemAwake()
    {
        m_ModifierButton.Button.onClick.AddListener(OnModifier);
        m_KeyCodeButton.Button.onClick.AddListener(OnKeyCode);
        m_ClearModifierMapping.Button.onClick.AddListener(OnClearModifierMapping);
        m_ClearKeyCodeButton.Button.onClick.AddListener(OnClearKeyMapping);
        m_ClearKeyCodeButton.ButtonText.text = TitleClear;
        m_ClearModifierMapping.ButtonText.text = TitleClear;
        base.OnListItemAwake();
    }

    void OnClearKeyMapping()
    {
        // Changes the bound KeyRemap in place, so the list's own data changes too.
        m_KeyRemap.m_Key = KeyCode.None;
        UpdateUi();
    }

    void OnClearModifierMapping()
    {
        m_KeyRemap.m_Modifier = KeyCode.None;
        UpdateUi();
    }

    void OnEnable()
    {
        UpdateUi();
    }

    void OnKeyCode()
    {
        if (OnKeyCodeAction != null) OnKeyCodeAction(this);
    }

    void OnModifier()
    {
        if (OnModifierAction != null)
            OnModifierAction(this);
    }

    protected bool CanRemapKeyCode()
    {
        return KeyRemapper.CanRemapKeyCode(m_KeyRemap);
    }

    protected bool CanRemapModifierKeyCode()
    {
        // A modifier can be remapped only when a remap is bound and its key can be remapped.
        return m_KeyRemap != null && CanRemapKeyCode();
    }

    protected void UpdateEnabledState()
    {
        bool canRemapKeyCode = CanRemapKeyCode();
        var keyCodeButton = m_KeyCodeButton.Button;
        var clearKeyCodeButton = m_ClearKeyCodeButton.Button;
        // The chained assignment enables or disables the button and its clear button together.
        keyCodeButton.interactable = clearKeyCodeButton.interactable = canRemapKeyCode;
        // A single space rather than an empty string replaces the X when disabled.
        m_ClearKeyCodeButton.ButtonText.text = canRemapKeyCode ? TitleClear : " ";

        bool canRemapModifierKeyCode = CanRemapModifierKeyCode();
        var modifierButton = m_ModifierButton.Button;
        var clearModifierButton = m_ClearModifierMapping.Button;
        modifierButton.interactable = clearModifierButton.interactable = canRemapModifierKeyCode;
        m_ClearModifierMapping.ButtonText.text = canRemapKeyCode? TitleClear : " ";
    }

    public void UpdateUi()
    {
        m_ModifierButton.ButtonText.text = ModiferText;
        m_KeyCodeButton.ButtonText.text = KeyCodeText;
        m_Description.text = DescriptionText;
        UpdateEnabledState();
    }

    public override void SetListElementData(KeyRemap listElementData)
    {
        m_KeyRemap = listElementData;
        UpdateUi();
    }

    public override KeyRemap GetItemData()
    {
        return m_KeyRemap;
    }

    public override void ListItemUpdate()
    {
        UpdateUi();
        base.ListItemUpdate();
    }
}
