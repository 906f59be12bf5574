/*
 * Shows one user in the login list with name, logo icon and delete button, refreshing its fields
 * every frame. The delete button asks Manager to delete that user and is visible only while a save
 * folder exists for that user.
 */
using UnityEngine;
using UnityEngine.UI;

class LoginUserListElementUi : ListElementUi<UserData>
{
	[Tooltip("Displays user name")]
	public Text m_UserNameText = null;

	[Tooltip("Displays users icon")]
	public Image m_Icon = null;

	public PrefabButton m_DeleteButton = null;

    private UserData m_UserData = null;

	public override void OnListItemAwake()
	{
        m_DeleteButton.Button.onClick.AddListener( OnDelete );
		base.OnListItemAwake();
        // Moves the delete button to the last sibling so it draws above the element's other
        // children.
        m_DeleteButton.transform.SetAsLastSibling( );
	}

    private void OnDelete( )
    {
        Manager.ptr.DoDeleteUser( m_UserData );
    }

	public override void SetListElementData(UserData userData)
	{
		// A null user hides the element and clears the name text.
		gameObject.SetActive( userData != null );
		m_UserData = userData;
		PopulateFields();
	}

	private void PopulateFields()
	{
		if (m_UserData == null)
		{
			m_UserNameText.text = string.Empty;
		}
		else
		{
			m_UserNameText.text = m_UserData.UserName;
			m_Icon.sprite = m_UserData.UserConfiguration.LogoSprite;
		}
		UpdateDeleteButton();
	}

	private void UpdateDeleteButton()
	{
		m_DeleteButton.gameObject.SetActive( m_UserData != null && SaveGame.UserFolderExists( m_UserData.UserName ) );
	}

	private void Update()
	{
		PopulateFields();
	}

	public override UserData GetItemData()
	{
		return m_UserData;
	}
}
