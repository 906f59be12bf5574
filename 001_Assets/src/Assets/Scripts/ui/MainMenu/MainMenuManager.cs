/// IMainMenu.cs
using Assets.Scripts.ui.LoadOut;
using Assets.Standard_Assets.Scripts.Utility_Scripts;

namespace Assets.Scripts.ui.MainMenu
{
    /// <summary>
    /// Holds the loadout menu manager for the main menu and reports whether a game is running.
    /// </summary>
    public class MainMenuManager
	{
        protected LoadoutMenuManager m_LoadoutMenuManager = null; 

		public MainMenuManager()
		{
			m_LoadoutMenuManager = new LoadoutMenuManager();
		}

		/// <summary>
		/// Read from Manager.ptr on each access rather than stored here.
		/// </summary>
		public bool GameInProgress { get { return Manager.ptr.GameInProgress; } }

		public LoadoutMenuManager GetLoadoutMenuManager()
		{
			return m_LoadoutMenuManager;
		}
	}
}
