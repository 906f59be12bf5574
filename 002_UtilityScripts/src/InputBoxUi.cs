/*
 * Runs a modal message or input box whose layout is picked by InputBoxType. Show activates the
 * object and can pause through a time scaler. OnEnable then clears the result, focuses the input
 * field and applies the layout. OK and Cancel (including Escape and Hide) record the result and
 * deactivate the object, and OnDisable resets the time scaler. Callers read IsOk or InputResult
 * once the box is inactive. Control accessors search the container prefab instances on every call
 * rather than caching.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InputBoxUi : MonoBehaviour
{
    /// <summary>
    /// Each value maps to a set of visible containers in UpdateInputBoxType; for example, MbInputOk
    /// shows the input field and OK but hides Cancel.
    /// </summary>
    public enum InputBoxTypes { MbOk, MbOkcancel, MbInput, MbInputOk }

    [Tooltip("Displays main caption for input box")]
    public Text m_TitleText;

    [Tooltip("Displays label for input control")]
    public Text m_InputFieldLabel;

    [Tooltip("Contains the input control prefab")]
    public UiPrefabContainer m_InputControlContainer;

    public PrefabButton m_OkButtonContainer;
    public PrefabButton m_CancelButtonContainer;

    // When set dynmically changes the label value.
    private Func<string> m_InputFieldLabelFunc;

    protected InputBoxTypes m_InputBoxType;
    protected TimeManager.TimeScaler m_TimeScaler;

    /// <summary>
    /// Set true only by OnOk; cleared on every enable and on cancel, so a stale OK from an earlier
    /// showing never carries over.
    /// </summary>
    private bool m_Ok;

    public InputBoxTypes InputBoxType
    {
        get { return m_InputBoxType; }
        // The layout is applied at once, even while hidden, and OnEnable applies it again.
        set
        {
            m_InputBoxType = value;
            UpdateInputBoxType();
        }
    }

    public bool IsOk()
    {
        return m_Ok;
    }

    public bool InputResult { get { return m_Ok; } }
    public string InputText { get { return InputField.text; } set { InputField.text = value; } }
    /// <summary>
    /// Passing true searches inactive objects too, so the field is found even when the MbOk layout
    /// has hidden its container.
    /// </summary>
    public InputField InputField { get { return m_InputControlContainer.UiPrefabInstance.GetComponentInChildren<InputField>(true); } }
    public Button OkButton { get { return m_OkButtonContainer.UiPrefabInstance.GetComponentInChildren<Button>(true); } }
    public Text OkButtonText { get { return OkButton.gameObject.GetComponentInChildren<Text>(true); } }
    public Button CancelButton { get { return m_CancelButtonContainer.UiPrefabInstance.GetComponentInChildren<Button>(true); } }
    public Text CancelButtonText { get { return CancelButton.gameObject.GetComponentInChildren<Text>(true); } }
    public string InputFieldLabelText { set { m_InputFieldLabel.text = value; } }
    public Func<string> InputFieldLabelTextFunc { set { m_InputFieldLabelFunc = value; } }
    public string TitleText { set { m_TitleText.text = value; } }

    private void Awake()
    {
        // Show pauses this scaler and OnDisable resets it. Listeners are added once, so they
        // persist across showings.
        m_TimeScaler = TimeManager.AddTimeScaler(1f);
        OkButton.onClick.AddListener(OnOk);
        CancelButton.onClick.AddListener(OnCancel);
        InputField.onEndEdit.AddListener(OnEndEdit);
    }

    private void Update()
    {
        // Escape cancels only in the MbOkcancel layout, not in MbInput, even though that layout
        // also shows Cancel.
        if (Input.GetKeyDown(KeyCode.Escape) && InputBoxType == InputBoxTypes.MbOkcancel)
        {
            OnCancel();
        }

        // When set, the function's result overwrites the label every frame, replacing any text set
        // through InputFieldLabelText.
        if (m_InputFieldLabelFunc != null)
        {
            InputFieldLabelText = m_InputFieldLabelFunc();
        }
    }

    /// <summary>
    /// With pause false the box still opens; OnEnable runs inside SetActive before any pause is
    /// applied.
    /// </summary>
    public void Show(bool pause = true)
    {
        gameObject.SetActive(true);

        if (pause)
        {
            m_TimeScaler.Pause();
        }
    }

    private void OnEnable()
    {
        m_Ok = false;
        InputField.Select();
        UpdateInputBoxType();
    }

    private void OnDisable()
    {
        // Runs on every close, whether by OK, cancel or Hide, so a pause never outlives the box.
        m_TimeScaler.Reset();
    }

    private void OnOk()
    {
        m_Ok = true;
        gameObject.SetActive(false);
    }

    private void OnCancel()
    {
        m_Ok = false;
        gameObject.SetActive(false);
    }

    private void OnEndEdit(string inputText)
    {
        // Finishing an edit only moves focus to OK; the result is still set by clicking OK.
        OkButton.Select();
    }

    private void UpdateInputBoxType()
    {
        switch (m_InputBoxType)
        {
            case InputBoxTypes.MbOk:
                m_OkButtonContainer.gameObject.SetActive(true);
                m_CancelButtonContainer.gameObject.SetActive(false);
                m_InputControlContainer.gameObject.SetActive(false);
                break;
            case InputBoxTypes.MbOkcancel:
                m_OkButtonContainer.gameObject.SetActive(true);
                m_CancelButtonContainer.gameObject.SetActive(true);
                m_InputControlContainer.gameObject.SetActive(false);
                break;
            case InputBoxTypes.MbInput:
                m_OkButtonContainer.gameObject.SetActive(true);
                m_CancelButtonContainer.gameObject.SetActive(true);
                m_InputControlContainer.gameObject.SetActive(true);
                break;
            case InputBoxTypes.MbInputOk:
                m_OkButtonContainer.gameObject.SetActive(true);
                m_CancelButtonContainer.gameObject.SetActive(false);
                m_InputControlContainer.gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Hiding counts as a cancel, so IsOk returns false afterwards.
    /// </summary>
    public void Hide()
    {
        OnCancel();
    }
}
