using UnityEngine.UI;


/// <summary>
/// Scroll list of users that exposes its new-user button and that button's label.
/// </summary>
public class LoginUserListUi : ItemScrollListUi<UserData>
{
    public PrefabButton m_NewUserButton = null;

    public Button NewUserButton { get { return m_NewUserButton.Button; } }
    public Text NewUserButtonText { get { return m_NewUserButton.ButtonText; } }
}
