/*
 * Options panel with a primary list for one OptionGroup and a secondary list that appears when a
 * sub-menu item is chosen. The panel handles list events for both lists and keeps the selected
 * resolution the same in each. Apply changes the screen, then asks the player to keep the changes
 * before a countdown ends. A No answer or a timeout reverts the resolution and full-screen state.
 * Closing with unapplied video changes first asks whether to apply or revert, and disabling the
 * panel saves the user options.
 */
using UnityEngine;
using Assets.Scripts.ui.MainMenu;
using System.Collections;
using UnityEngine.UI;

public class MultiLayerOptionsMenuPanelUi : MenuPanelUi, IListEvents<OptionData> {
	[TooltipAttribute("Displays top level settings")]
	public UiPrefabContainer m_OptionDataListContainer;
	[TooltipAttribute("Displays sub menu options")]
	public UiPrefabContainer m_SubMenuListUiContainer;
	[TooltipAttribute("Displays name of child sub menu")]
	public Text m_ChildSubMenuHeading;
	[TooltipAttribute("Options list to display")]
	public OptionGroup m_OptionGroup;
	[TooltipAttribute("Displays the calibration image, for brightness settings.")]
	public Image m_CalibrationImage;
	// How long to display resolution confirmation change dialog.
	[TooltipAttribute("How long to display resolution confirmation change dialog.")]
	public float m_ConfirmationCountTime = 15;
	/// <summary>
	/// One static instance is shared by every panel and is overwritten each time
	/// CurrentGameResolution is read.
	/// </summary>
	protected static Resolution m_CurrentGameResolution = new Resolution();
	protected Coroutine m_ApplySettingsRoutine = null;
	private float m_TimeRemaining = 0;

	/// <summary>
	/// Read from the secondary list, but a write goes to both lists so they stay in step.
	/// </summary>
	public Resolution SelectedResolution {
		get {
			return SecondaryListUi.SelectedResolution;
		}
		set {
			OptionDataListUi primary = PrimaryListUi;
			Resolution res = value;
			SecondaryListUi.SelectedResolution = res;
			primary.SelectedResolution = res;
		}
	}

	public OptionDataListUi PrimaryListUi {
		get {
			return m_OptionDataListContainer.GetComponentInInstance<OptionDataListUi>(true);
		}
	}

	public OptionDataListUi SecondaryListUi {
		get {
			return m_SubMenuListUiContainer.GetComponentInInstance<OptionDataListUi>(true);
		}
	}

	private Button ApplyButton {
		get {
			return PrimaryListUi.ApplyButton;
		}
	}

	/// <summary>
	/// Width and height come from Screen.width and Screen.height; only the refresh rate comes from
	/// Screen.currentResolution.
	/// </summary>
	public static Resolution CurrentGameResolution {
		get {
			m_CurrentGameResolution.width = UnityEngine.Screen.width; 
			m_CurrentGameResolution.height = UnityEngine.Screen.height;
			m_CurrentGameResolution.refreshRate = Screen.currentResolution.refreshRate;
			return m_CurrentGameResolution;
		}
	}

	protected override void MenuPanelAwake() {
		SelectedResolution = CurrentGameResolution;
		PrimaryListUi.OptionsGroup = m_OptionGroup;
		PrimaryListUi.ListEvents = this;
		PrimaryListUi.ShowApplyButton(false);
		SecondaryListUi.ShowApplyButton(false);
		SecondaryListUi.ListEvents = this;
		// The secondary list starts with no group and stays hidden until a sub-menu item is
		// chosen.
		SecondaryListUi.OptionsGroup = OptionGroup.None;
		m_SubMenuListUiContainer.gameObject.SetActive (false);
	 
		if(ApplyButton) {
			ApplyButton.onClick.AddListener(OnApply);
		}

		// Need to activate Option Ui scripts to receive events for options values changed.
		PrimaryListUi.gameObject.SetActive(true);
		SecondaryListUi.gameObject.SetActive(true);
		// Don't show calibration on awake.
		ShowCalibrationImage(false);
		base.MenuPanelAwake();
	}

	public void OnApply() {
		// Records the screen state from before the change so the routine can put it back.
		Resolution revertResolution = CurrentGameResolution;
		bool revertFullScreen = Screen.fullScreen;
		// The old routine handle goes through SafeStopCoroutine before the new one replaces it in
		// m_ApplySettingsRoutine.
		this.SafeStopCoroutine(ref m_ApplySettingsRoutine);
		m_ApplySettingsRoutine = StartCoroutine(ApplySettingsRoutine(revertResolution, revertFullScreen));
	}


	IEnumerator ApplySettingsRoutine(Resolution revertResolution, bool revertFullScreen) {
		RoutineBegin();
		Resolution res = SelectedResolution;
		UIManager.SetScreenResolution(res.width, SelectedResolution.height, DebugOptions.GetUser().m_ResFullScreen);
		yield return this.WaitForEndOfFrame(3);

		// In full-screen mode the resolution is set a second time after the frame wait.
		if(DebugOptions.GetUser().m_ResFullScreen) {
			res = SelectedResolution;
			UIManager.SetScreenResolution(res.width, SelectedResolution.height, DebugOptions.GetUser().m_ResFullScreen);
			yield return this.WaitForEndOfFrame(3);
		}

		// The countdown uses unscaled time, so it still runs when Time.timeScale is 0. With the
		// default of 15, the message first shows 15, and 14.7 seconds left shows as 14 because the
		// cast truncates.
		m_TimeRemaining = m_ConfirmationCountTime;
		bool userOk = false;
		bool userResponded = false;
		Manager.GetUIManager().DoModalMessageBox(TextManager.GetLoc("KEEP_SETTINGS_CHANGES_TITLE"), 
		                                         null, 
		                                         InputBoxUi.InputBoxTypes.MbOkcancel, 
		                                         TextManager.GetLoc("YES"), 
		                                         TextManager.GetLoc("NO"), 	
		                                         delegate(bool b) { 
			// Sets both flags, which ends the wait loop on the next frame.
			userOk = b;
			userResponded = true;
		}, GetConfirmKeepChangesMsgText);

		while(m_TimeRemaining > 0 && !userResponded) {
			m_TimeRemaining -= Time.unscaledDeltaTime;
			yield return null;
		}

		// A timeout leaves userOk false, so it falls through to the revert below.
		if(!userResponded) {
			// Hide message after time limit reached.
			Manager.GetUIManager().InputBoxUi.Hide();
		}

		if(!userOk) {
			// Restores the screen and then resets the selection and the stored full-screen flag to
			// match it.
			UIManager.SetScreenResolution(revertResolution.width, revertResolution.height, revertFullScreen);
			yield return this.WaitForEndOfFrame(3);
			RevertChanges();
		}

		RoutineEnd();
		m_ApplySettingsRoutine = null;
	}

	/// <summary>
	/// Passed to the message box as a callback, so the text can show the seconds left as they fall.
	/// </summary>
	string GetConfirmKeepChangesMsgText() {
		string format = TextManager.GetLoc("KEEP_SETTINGS_CHANGES_MSG");
		return string.Format(format,(int)m_TimeRemaining);
	}
		
	protected override void OnMenuPanelEnable() {	
		// Don't show calibration on enable.
		ShowCalibrationImage(false);
		// Subscribes only for the Video group; OnMenuPanelDisable unsubscribes under the same
		// condition.
		if(m_OptionGroup == OptionGroup.Video) {
			DebugOptions.OnBrightnessChanged += OnBrightnessChanged;
		}
		base.OnMenuPanelEnable();
	}

	void OnBrightnessChanged(float brightness) {
		ShowCalibrationImage(true);
	}

	protected override void UpdateMenuPanel() {
		UpdateApplyButton();
		base.UpdateMenuPanel();
	}

	public void UpdateApplyButton() {
		PrimaryListUi.ShowApplyButton(SettingsDirty());
	}

	/// <summary>
	/// Only the Video group can be dirty. It is dirty when the stored full-screen flag differs from
	/// Screen.fullScreen, or when OptionDataListUi.Same finds the selected and current resolutions
	/// differ.
	/// </summary>
	bool SettingsDirty() {
		if(PrimaryListUi.OptionsGroup == OptionGroup.Video) {
			return (DebugOptions.GetUser().m_ResFullScreen != Screen.fullScreen || !OptionDataListUi.Same(SelectedResolution, CurrentGameResolution));
		}
		return false;
	}

	public void OnItemSelected (OptionData listItem, ListUi<OptionData> sourceList)	{	
		// The calibration image is shown only while the chosen item is the brightness field.
		ShowCalibrationImage(IsBrightnessOption(listItem));

		if(sourceList == PrimaryListUi) {
			OnPrimaryMenuItemSelected(listItem);
		}else if(sourceList == SecondaryListUi) {
			OnSecondaryMenuItemSelected(SecondaryListUi.OptionsGroup);
		}
	}

	bool IsBrightnessOption(OptionData listItem) {
		FieldPropertyData fieldPropertyData = listItem as FieldPropertyData;
		// Matched on the reflected field name, so renaming m_Brightness would stop the image from
		// appearing.
		return fieldPropertyData != null && fieldPropertyData.FieldInfo.Name == "m_Brightness";
	}
	
	void ShowCalibrationImage(bool enable) {
		// When UI brightness is on, showing the image also hides the sub-menu list. When it is
		// off, the image is always hidden.
		if(Manager.GetUIManager().UiCanvasManager.IsUiBrightnessEnabled()) {
			if(enable) {
				m_SubMenuListUiContainer.gameObject.SetActive(false);
			}
			if ( m_CalibrationImage && m_CalibrationImage.gameObject.activeSelf != enable) {
				m_CalibrationImage.gameObject.SetActive(enable);
			}
		}else {
			if(m_CalibrationImage && m_CalibrationImage.gameObject.activeSelf ) {
				m_CalibrationImage.gameObject.SetActive(false);
			}
		}
	}		
	void OnSecondaryMenuItemSelected(OptionGroup optionsGroup) {
		switch(optionsGroup) {
		case OptionGroup.VideoResolution:
			{
				// Copies the resolution picked in the secondary list into both lists through the
				// setter.
				SelectedResolution = SecondaryListUi.SelectedResolution;
			}
			break;
		}
	}

	void OnPrimaryMenuItemSelected(OptionData listItem) {
		SubMenuOptionData subMenuOption = listItem as SubMenuOptionData;
		if(subMenuOption == null) {
			m_SubMenuListUiContainer.gameObject.SetActive(false);
		}else {
			m_SubMenuListUiContainer.gameObject.SetActive(true);
			SecondaryListUi.OptionsGroup = subMenuOption.OptionGroup;
			// The resolution sub-menu is given the current selection so it opens on it.
			if(subMenuOption.OptionGroup == OptionGroup.VideoResolution) {
				SecondaryListUi.SelectedResolution = SelectedResolution;
			}
			m_ChildSubMenuHeading.text = OptionNames.GetOptionGroupName(SecondaryListUi.OptionsGroup).ToUpper();
		}
	}

	public bool IsListItemSelected (OptionData listItem, ListUi<OptionData> sourceList)
	{
		SubMenuOptionData subMenuOptionData = listItem as SubMenuOptionData;
		if(subMenuOptionData != null) {
			// A sub-menu item counts as selected only while the secondary list is visible and
			// showing that item's group.
			return (m_SubMenuListUiContainer.gameObject.activeSelf && 
			        subMenuOptionData.OptionGroup == SecondaryListUi.OptionsGroup );
		}
		return false;
	}

	public void OnListModified ()	{	
	}

	public override bool CanClose {
		get {
			// Each read of this property while settings are dirty starts another confirmation
			// routine and refuses the close.
			if(IsVisible() && SettingsDirty() ) {
				StartCoroutine(ConfirmApplyChangesRoutine());
				return false;
			}
			return base.CanClose;
		}
	}

	public override Coroutine DoCloseRoutine () {
		if(IsVisible() && SettingsDirty()) {
			// Waits for the apply-or-revert prompt to finish before running the base close
			// routine.
			return WaitThenInvoke(StartCoroutine(ConfirmApplyChangesRoutine()), base.DoCloseRoutine);
		}		
		return base.DoCloseRoutine();
	}

	IEnumerator ConfirmApplyChangesRoutine () {
		RoutineBegin();
		yield return Manager.GetUIManager().DoModalMessageBox( TextManager.GetLoc("APPLY_SETTINGS_CHANGES_TITLE"), 
		                                                      TextManager.GetLoc("APPLY_SETTINGS_CHANGES_MSG"), 
		                                                      InputBoxUi.InputBoxTypes.MbOkcancel, 
		                                                      TextManager.GetLoc("MSG_BOX_APPLY"), 
		                                                      TextManager.GetLoc("MSG_BOX_REVERT"));
		try {
			// The answer is read after the modal returns. Apply starts the timed keep-changes
			// routine, and any other answer reverts. The finally block calls RoutineEnd even if
			// this throws.
			if(Manager.GetUIManager().InputOk()) {
				OnApply();
			} else {
				RevertChanges();
			}
		}catch(System.Exception ioe) {
			Debug.LogError("Exception in ConfirmApplyChangesRoutine " + ioe);
		}finally {
			RoutineEnd();
		}
	}
	
	void RevertChanges() {
		// Reverting resets the pending choices to the live screen, which clears the dirty state.
		DebugOptions.GetUser().m_ResFullScreen = Screen.fullScreen;
		SelectedResolution = CurrentGameResolution;
	}

	protected override void OnMenuPanelDisable() {
		if(m_OptionGroup == OptionGroup.Video) {
			DebugOptions.OnBrightnessChanged -= OnBrightnessChanged;
		}

		// Log a message as width/height heleps with screen controller issue
		if(DebugOptions.Get().m_UserOptions.m_ResWidth < 10 || 
		   DebugOptions.Get().m_UserOptions.m_ResHeight < 10) {
			Debug.LogError(" crazy res saved " + DebugOptions.Get().m_UserOptions.m_ResWidth + " , " + DebugOptions.Get().m_UserOptions.m_ResHeight);
		}
		
		// Ensure user options saved to file.
		DebugOptions.Get().SaveOptions();
		base.OnMenuPanelDisable();
	}

}
