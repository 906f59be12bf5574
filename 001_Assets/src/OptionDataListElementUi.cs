/*
 * Shows one OptionData as a list row and picks a control from the value type: a toggle for bool, a
 * slider for float or double, plain text for a read-only string and an input field for an editable
 * string. SetListElementData stores the option, and PopulateFields activates only the matching
 * control, fills it and caches the current value. Each frame Update compares the live value with
 * that cache and rebuilds the row when they differ. Slider moves and finished text edits write
 * straight back through SetValue. Clicks flip bools, focus editable strings and then call the
 * option's Select before the base click handling.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OptionDataListElementUi : ListElementUi<OptionData>, Assets.Scripts.ui.IToolTipQuery
{

    [Tooltip("Displays title of option")]
    public Text m_NameField;

    public Toggle m_Toggle;
    public Slider m_Slider;

    public Text m_StringValue;
    public InputField m_InputString;

    /// <summary>
    /// Set only through SetListElementData and null until then; PopulateFields and ReadOnly
    /// tolerate null.
    /// </summary>
    private OptionData m_ListElementData;

    /// <summary>
    /// used for Values because something in the list changes this ourselves
    /// No point checking for float == float every single frame just because we can't AddListener to the type Float
    /// </summary>
    private object m_DisplayedValue;

    private OptionData OptionData { get { return m_ListElementData; } }

    public override void OnListItemAwake()
    {
        // The toggle itself takes no input; bool options are flipped through OnClick on the row
        // instead.
        m_Toggle.interactable = false;
        m_Slider.interactable = true;
        m_Slider.onValueChanged.AddListener(OnSliderChanged);
        m_InputString.onEndEdit.AddListener(OnEndEdit);

        base.OnListItemAwake();
    }

    private void OnSliderChanged(float floatValue)
    {
        // SetValue always receives a boxed float, even when the option's type is double.
        OptionData.SetValue(floatValue);
    }

    void OnEndEdit(string stringValue)
    {
        OptionData.SetValue(stringValue);
    }

	void OnEnable()
	{
        // Update does not run while the row is disabled, so the row is refreshed on re-enable to
        // show values that changed while hidden.
        PopulateFields();
	}

    public static bool CanDisplay(System.Type type)
    {
        // A null type counts as displayable, which covers SubMenuOptionData entries built with the
        // default null type.
        if (type == null)
            return true;

        // String types are not accepted here even though PopulateFields can show them.
        return IsToggleType(type) || IsSliderType(type);
    }

    public static bool IsToggleType(System.Type type)
    {
        return (ReferenceEquals(type, typeof(bool)) || ReferenceEquals(type, typeof(Boolean)));
    }

    public static bool IsSliderType(System.Type type)
    {
        return ReferenceEquals(type, typeof(double)) || ReferenceEquals(type, typeof(float)) || ReferenceEquals(type, typeof(Single));
    }

    private void PopulateFields()
    {
        if (m_ListElementData == null)
            return;
        // This cached value is what UpdateDisplayedValue compares against each frame.
        m_DisplayedValue = m_ListElementData.GetValue();
        m_NameField.text = m_ListElementData.OptionName;
        //Toggle
        m_Toggle.gameObject.SetActive(IsToggleType(OptionData.GetValueType()));
        // activeSelf reflects the SetActive call just made, so only the visible control gets
        // filled.
        if (m_Toggle.gameObject.activeSelf)
        {
            m_Toggle.isOn = GetOptionValueAsBool();
        }

        m_Slider.gameObject.SetActive(IsSliderType(OptionData.GetValueType()));
        if (m_Slider.gameObject.activeSelf)
        {
            // Convert handles both float and double values accepted by IsSliderType.
            m_Slider.value = Convert.ToSingle(OptionData.GetValue());
        }
        // This ReadOnly is the row's own method, which is also true when no option is set.
        m_StringValue.gameObject.SetActive(OptionData.IsStringType(OptionData.GetValueType()) && ReadOnly());
        if (m_StringValue.gameObject.activeSelf)
        {
            m_StringValue.text = (string)OptionData.GetValue();
        }
        m_InputString.gameObject.SetActive(OptionData.IsStringType(OptionData.GetValueType()) && !ReadOnly());
        if (m_InputString.gameObject.activeSelf)
        {
            m_InputString.characterLimit = OptionData.MaxStringLength;
            m_InputString.text = (string) OptionData.GetValue();
        }
    }

    /// <summary>
    /// When an option like "Brightness" can't be written
    /// </summary>
    /// <returns></returns>
    bool ReadOnly()
    {
        return m_ListElementData == null || m_ListElementData.ReadOnly();
    }

    public override void SetListElementData(OptionData listElementData)
    {
        m_ListElementData = listElementData;
        PopulateFields();
    }

    public override OptionData GetItemData()
    {
        return m_ListElementData;
    }

    /// <summary>
    /// Unboxing cast that throws unless the option's value is a bool.
    /// </summary>
    protected bool GetOptionValueAsBool()
    {
        return ((bool)OptionData.GetValue());
    }

    public override void OnClick()
    {
        if (IsToggleType(OptionData.GetValueType()))
        {
            // The toggle is read back after the write, so it shows what the option actually holds
            // after SetValue.
            OptionData.SetValue(!GetOptionValueAsBool());
            m_Toggle.isOn = GetOptionValueAsBool();
        }

        if (OptionData.IsStringType(OptionData.GetValueType()))
        {
            if (!ReadOnly())
            {
                m_InputString.ActivateInputField();
            }
        }
        // Select runs for every option type, after the type-specific handling above.
        OptionData.Select();

        base.OnClick();
    }

    public string GetToolTipText(GameObject go)
    {
        // Rows without data give a null tooltip.
        return OptionData == null ? null : OptionData.ToolTipText;
    }

	void Update()
	{
		UpdateDisplayedValue();
	}

    void UpdateDisplayedValue()
    {
        // Any change in value rebuilds the whole row; Equals avoids a
        // reference comparison of boxed values.
        if (m_ListElementData != null && !object.Equals(m_ListElementData.GetValue(), m_DisplayedValue))
        {
            // PopulateFields refreshes m_DisplayedValue, so one change causes a single rebuild and
            // later frames match again.
            PopulateFields();
        }
    }
}
