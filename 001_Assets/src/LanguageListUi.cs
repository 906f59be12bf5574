/*
 * Lists TextManager's supported languages. Choosing one switches the active language and stores
 * its enum name in the user options. It also sets the override flag, so the stored choice is used
 * instead of the system language.
 */
using UnityEngine;
using Assets.Scripts.ui.MainMenu;


public class LanguageListUi : ItemScrollListUi<TextManager.Language>, IListDataSource<TextManager.Language>, IListEvents<TextManager.Language> {

	public int Count {
		get {
			return TextManager.SupportedLanguages.Count;
		}
	}
	
	public TextManager.Language this[int _index] {
		get {
			return TextManager.SupportedLanguages[_index];
		}
	}
	
	public void RefreshData () {
	}
	
	public void OnItemSelected (TextManager.Language listItem, ListUi<TextManager.Language> sourceList)	{	
		TextManager.SetLanguage(listItem);
		DebugOptions.GetUser().m_CurrentLanguage = listItem.ToString();
		DebugOptions.GetUser().m_OverrideSystemLanguage = true;
	}
	
	public bool IsListItemSelected (TextManager.Language listItem, ListUi<TextManager.Language> sourceList)	{
		return false;
	}
	
	public void OnListModified ()	{	
	}

}
