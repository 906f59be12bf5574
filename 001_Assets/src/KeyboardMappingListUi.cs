/*
 * Lists the remappable key bindings and lets the player rebind a row's key or modifier by clicking
 * it and then pressing a key. The working list comes from DebugOptions.CopyKeys of the user's
 * keys. Clicking a row starts a coroutine that polls for a pressed key once per frame and writes
 * an accepted key into that row's KeyRemap. Game key commands are disabled while it waits. Restore
 * and Default copy values from the user's stored keys into the working list, matched by m_ID, and
 * Save copies the other way and saves the options.
 */
using UnityEngine;
using Assets.Scripts.ui.MainMenu;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class KeyboardMappingListUi : ItemScrollListUi<KeyRemap>, IListDataSource<KeyRemap>, IListEvents<KeyRemap> {
	private List<KeyRemap> m_KeyMappings = new List<KeyRemap>();
	public PrefabButton m_RestoreButton;
	public PrefabButton m_DefaultButton;
	public PrefabButton m_SaveButton;

	protected KeyboardMappingListElementUi m_CurrentKeyMappingListElement;
	private bool m_WaitingForInput;
	
	public List<KeyRemap> KeyMappings {
		get {
			return m_KeyMappings;
		}
		set {
			m_KeyMappings = value;
		}
	}

	protected override void ListAwake() {
		// Turned off before base.ListAwake runs; the list is populated explicitly in OnListEnable
		// instead.
		AutoPopulate = false;
		base.ListAwake ();
		// Only entries that KeyRemapper.CanRemapKeyCode accepts are kept. Save, Restore and
		// Default then move key values between this list and the user's m_Keys by matching m_ID.
		KeyMappings = DebugOptions.CopyKeys(ref DebugOptions.GetUser().m_Keys).Where (KeyRemapper.CanRemapKeyCode).ToList();
		m_RestoreButton.Button.onClick.AddListener (OnRestore);
		m_DefaultButton.Button.onClick.AddListener(OnDefault);
		m_SaveButton.Button.onClick.AddListener(OnSaveClicked);
	}

	public int Count {
		get {
			return KeyMappings.Count;
		}
	}

	public bool WaitingForInput {
		get {
			return m_WaitingForInput;
		}

		set {
			// Acts only on a real change, so Disable and EnableKeyCommands are called once per
			// transition from here.
			if(m_WaitingForInput != value) {
				m_WaitingForInput = value;
				if ( m_WaitingForInput ) {
					// tile ui disablea movement keys etc.
					// better stop game being able to respond to *any* key commands
					Manager.ptr.DisableKeyCommands ();
				}else {
					Manager.ptr.EnableKeyCommands ();
				}
			}
		}
	}

	public KeyRemap this[int _index] {
		get {
			return KeyMappings[_index];
		}
	}

	protected override void OnListElementAdded (ListElementUi<KeyRemap> listElementUi)
	{
		KeyboardMappingListElementUi keyMapping = listElementUi.GetComponent<KeyboardMappingListElementUi> ();
		// A row's key and modifier controls both lead to StartMappingRoutine and differ only in
		// the modifier flag.
		keyMapping.OnKeyCodeAction += OnKeyCodeAction;
		keyMapping.OnModifierAction += OnModifierAction;

		base.OnListElementAdded (listElementUi);
	}

	void OnKeyCodeAction (KeyboardMappingListElementUi keyMapping) {
		StartMappingRoutine (keyMapping, false);
	}

	void OnModifierAction (KeyboardMappingListElementUi keyMapping)  {
		StartMappingRoutine (keyMapping, true);
	}

	void StartMappingRoutine(KeyboardMappingListElementUi keyMapping, bool modifier) {
		// Cancels any earlier wait before switching rows. The cancelled routine never reaches
		// FinishMapping, so WaitingForInput stays true and key commands stay disabled until the
		// new wait finishes.
		StopAllCoroutines();
		m_CurrentKeyMappingListElement = keyMapping;	
		StartCoroutine(WaitForKeyCodeRoutine(modifier));	
	}

	void SetKeyCode(bool modifier, KeyCode keyCode) {
		// Null once FinishMapping has run, so a key that arrives late has nothing to write to.
		if ( m_CurrentKeyMappingListElement == null) {
			return;
		}
	
		if (modifier ) {
			m_CurrentKeyMappingListElement.KeyRemap.m_Modifier = keyCode;
		}else {
			m_CurrentKeyMappingListElement.KeyRemap.m_Key = keyCode;
		}
	}

	void ClearKeyCode(bool modifier) {
		SetKeyCode(modifier, KeyCode.None);
	}

	bool ValidKey(bool modifier, KeyCode keyCode) {
		// A key counts only if KeyRemapper gives it a non-empty name. The modifier slot then
		// accepts only keys that ValidModifierKey approves, and the main slot accepts only keys it
		// rejects. A rejected key is ignored and the wait goes on.
		if ( HasLocalisationForKey(keyCode)) {
			bool modifierKey =KeyRemapper.ValidModifierKey(keyCode);
			if (modifier) {
				return  modifierKey;
			}else {
				return !modifierKey;
			}
		}
		return false;
	}

	bool HasLocalisationForKey(KeyCode keyCode)  {
		return !string.IsNullOrEmpty(KeyRemapper.GetKeyName(keyCode));
	}

	IEnumerator WaitForKeyCodeRoutine(bool modifier) {
		WaitingForInput = true;
		while ( true ) {
			// Checked once per frame because of the yield at the end of the loop.
			KeyCode keyCode = Utils.GetCurrentKeyDown();
			// Escape clears the slot to KeyCode.None rather than cancelling, so Escape itself can
			// never be bound.
			if ( keyCode == KeyCode.Escape ) {
				ClearKeyCode(modifier);
				FinishMapping ();
				yield break;
			}


			if ( keyCode != KeyCode.None && ValidKey(modifier, keyCode)) {
				SetKeyCode(modifier, keyCode);
				FinishMapping ();
				yield break;
			}
			yield return null;
		}
	}

	void FinishMapping() {
		// Turns game key commands back on and redraws the row so it shows the new binding.
		WaitingForInput = false;
		if ( m_CurrentKeyMappingListElement != null ) {
			m_CurrentKeyMappingListElement.UpdateUi();
			m_CurrentKeyMappingListElement = null;
		}
	}

	public void RefreshData () {
	}

	
	public void OnItemSelected (KeyRemap listItem, ListUi<KeyRemap> sourceList)	{
	}
	
	public bool IsListItemSelected (KeyRemap listItem, ListUi<KeyRemap> sourceList)	{
		return false;
	}
	
	public void OnListModified ()	{	
	}

	void OnSaveClicked() {
		// Copies the values into the user's stored keys by m_ID and then writes the options out.
		CopyMappings(KeyMappings, DebugOptions.GetUser().m_Keys);
		DebugOptions.Get().SaveOptions();
	}

	void OnDefault() {
		DebugOptions.Get().RestoreDefaultKeys();
		// After the user's keys are reset to defaults, they are copied into the working list and
		// the rows are redrawn.
		CopyMappings( DebugOptions.GetUser().m_Keys, KeyMappings);
		UpdateListElements();
	}

	/// <summary>
	/// Only m_Key and m_Modifier are copied, with each source entry matched to the first
	/// destination entry that has the same m_ID. A source entry with no match is skipped, and a
	/// destination entry with no match keeps its values.
	/// </summary>
	void CopyMappings(List<KeyRemap> _sourceKeys, List<KeyRemap> _destKeys) {
		foreach ( KeyRemap sourceKey in _sourceKeys ) {		
			var destKey = _destKeys.Find(_kr => { return _kr.m_ID == sourceKey.m_ID; });
			if ( destKey != null) {
				destKey.m_Key = sourceKey.m_Key;
				destKey.m_Modifier = sourceKey.m_Modifier;
			}
		}
	}

	void OnRestore() {
		// Reloads the working list from the user's stored keys, which drops any edits made since
		// the last Save.
		CopyMappings (DebugOptions.GetUser ().m_Keys, KeyMappings);
		UpdateListElements();
	}

	protected override void OnListEnable() {
		m_RestoreButton.ButtonText.text = TextManager.GetLoc("RESTORE").ToUpper();
		m_DefaultButton.ButtonText.text = TextManager.GetLoc("DEFAULT").ToUpper();
		m_SaveButton.ButtonText.text = TextManager.GetLoc("SAVE").ToUpper();

		DoPopulateListAsync (true);
		base.OnListEnable();
	}

	protected override void OnDisable()  {
		// Turns game key commands back on if a rebind was still waiting when the panel closed.
		if ( WaitingForInput ) {
			WaitingForInput = false;
		}
		// Restore keyboard to original mappings.
		KeyRemapper keyRemapper = Manager.GetKeyRemapper();
		keyRemapper.Init();
		base.OnDisable();
	}

}
