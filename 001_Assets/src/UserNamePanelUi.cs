/*
 * Handles the new-user name page: it resets game play options to defaults, focuses the name field
 * once it is active, and on confirm validates the trimmed name, creates and saves the user, and
 * passes it to the OnNameOk callback. Problems with the name appear in the message text instead.
 * LoginPanelUi sets OnNameOk to continue to the configure page.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UserNamePanelUi : MenuPanelUi
{
	public UiPrefabContainer m_UserNameInputContainer = null;

	[Tooltip("Displays any messages related to creating new user")]
	public Text m_MessageText = null;
	private NameEntered m_OnNameOk = null;

	[Tooltip("Manual position of caret (workaround for unity bug)")]
	public float m_CaretPosY = 8.0f;

	/// <summary>
	/// Finds the field's caret child by the name "&lt;field name&gt; Input Caret"; it is null while
	/// no such child exists.
	/// </summary>
	private GameObject InputCaret
	{
		get {
			string inputCaretName = UserNameInputUi.InputField.gameObject.name + " Input Caret";
			return UserNameInputUi.InputField.gameObject.FindInChildren(inputCaretName);
		}
	}

    public UserNameInputUi UserNameInputUi { get { return m_UserNameInputContainer.GetComponentInInstance<UserNameInputUi>( true ); } }

    public delegate void NameEntered(UserData userName);

    public InputField UserInputField { get { return UserNameInputUi.InputField; } }
    public Button ConfirmButton { get { return UserNameInputUi.ConfirmButton; } }

    #region Implementation

    protected override void MenuPanelAwake()
	{
		ConfirmButton.onClick.AddListener(OnConfirm);
		base.MenuPanelAwake();
	}

	/// <summary>
	/// Confirms only when Return or keypad Enter was pressed this frame, so leaving the field by
	/// clicking elsewhere does not submit.
	/// </summary>
	void OnEndEdit(string arg0)
	{
		if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
		{
			OnConfirm();
		}		
	}
	protected override void OnMenuPanelEnable()
	{
		ConfirmButton.gameObject.GetComponentInChildren<Text>(true).text = TextManager.GetLoc("CONFIRM");
		DebugOptions.Get().SetDefaultGamePlayOptions();
		// Down and right navigation from the field both lead to the confirm button.
		UserInputField.SetSelectOnDown(ConfirmButton);
		UserInputField.SetSelectOnRight(ConfirmButton);
		m_MessageText.text = string.Empty;
		base.OnMenuPanelEnable();
		// Selection waits in a coroutine until the field is active, then places the caret.
		StartCoroutine( SelectInputField( ) );

	}

    private void PositionCaret()
    {
        if( InputCaret )
        {
            // Keeps the caret's x position and forces its local y to m_CaretPosY.
            InputCaret.transform.localPosition = new Vector2( InputCaret.transform.localPosition.x, m_CaretPosY );
        }
    }

	private IEnumerator SelectInputField()
	{
		yield return this.WaitForActive( UserInputField.gameObject, true );
		EventSystem.current.SetSelectedGameObject( UserInputField.gameObject, null );
		PositionCaret( );
	}

	public NameEntered OnNameOk
	{
		set
		{
			m_OnNameOk = value;
		}
	}

	/// <summary>
	/// Copies the current game play options into the new user's configuration before saving, so the
	/// saved user keeps the choices made on this page; when creation fails only the message text
	/// changes.
	/// </summary>
	public void OnConfirm()
	{
		string userName = UserInputField.text;
		UserData createdUser = CreateUser(userName);
		if( createdUser != null )
		{
            DebugOptions.Get().SyncGamePlayOptions( createdUser.UserConfiguration );
			createdUser.Save();
			if (m_OnNameOk != null)
			{
				m_OnNameOk.Invoke(createdUser);
			}
		}
	}

	/// <summary>
	/// Checks run in order: invalid name, existing folder, then failed creation; each writes its
	/// localized message formatted with the trimmed name and returns null. Example: " Pilot " is
	/// trimmed to "Pilot", and if a folder "Pilot" exists the exists message is shown.
	/// </summary>
	private UserData CreateUser(string newUserName)
	{
		newUserName = newUserName.Trim();
		if (!SaveGame.ValidUserName(newUserName))
		{
			m_MessageText.text = string.Format(TextManager.GetLoc("USER_NAME_INVALID"), newUserName);
			return null;
		}
		if (SaveGame.UserFolderExists(newUserName))
		{
			m_MessageText.text = string.Format(TextManager.GetLoc("USER_NAME_EXISTS"), newUserName);
			return null;
		}
		UserData createdUser = SaveGame.CreateUser(newUserName);
		if (createdUser == null)
		{
			m_MessageText.text = string.Format(TextManager.GetLoc("USER_CREATE_FAILED"), newUserName);
			return null;
		}
		m_MessageText.text = string.Empty;
		return createdUser;
	}
}
#endregion
