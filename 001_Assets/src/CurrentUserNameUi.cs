/*
 * When enabled, shows the current user's name in the first child Text and the user's logo in the
 * assigned image, skipping either one that is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrentUserNameUi : MonoBehaviour {
	public Image m_LogoImage;

	private void OnEnable() {
		var lUserNameText = gameObject.GetComponentInChildren<Text>(true);
		if (lUserNameText != null) {
			lUserNameText.text = SaveGame.CurrentUser.UserName;
		}
		if (m_LogoImage != null) {
			m_LogoImage.sprite = SaveGame.CurrentUser.UserConfiguration.LogoSprite;
		}
	}
}
