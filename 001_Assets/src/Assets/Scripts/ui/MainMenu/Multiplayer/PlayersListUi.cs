/*
 * Fills a ScrollListUi with one PlayerListElementUi per player, showing all players or only remote
 * ones depending on m_ShowLocalPlayers. While enabled, it subscribes to the player manager's add,
 * remove and name-change events. Those handlers only set a dirty flag, and LateUpdate rebuilds the
 * list at most once per frame however many events arrived. On enable the list is rebuilt in full,
 * so it is current even for changes made while the panel was disabled.
 */
using UnityEngine;

namespace Assets.Scripts.ui.MainMenu.Multiplayer
{
    internal class PlayersListUi : MonoBehaviour
    {
        public PrefabButton m_OkButton;
        public bool m_ShowLocalPlayers;

        protected ScrollListUi m_PlayersListUi;
        protected bool m_PlayersDirty;

        public UnityEngine.UI.Button OkButton
        {
            get { return m_OkButton.Button; }
        }

        void Awake()
        {
            // Passing true lets the search find an inactive child, so the list is found even if it
            // starts hidden.
            m_PlayersListUi = GetComponentInChildren<ScrollListUi>(true);
        }

        void OnEnable()
        {
            UpdatePlayersList();
            RegisterListeners();
            m_OkButton.ButtonText.text = TextManager.GetLoc("BUTTON_OK");
        }

        void OnDisable()
        {
            DeregisterListeners();
        }

        void LateUpdate()
        {
            if (m_PlayersDirty)
            {
                UpdatePlayersList();
                m_PlayersDirty = false;
            }
        }

        protected void RegisterListeners()
        {
            Manager.GetNetworkManager().PlayerManager.PlayerAdded += OnPlayersChanged;
            Manager.GetNetworkManager().PlayerManager.PlayerRemoved += OnPlayersChanged;
            Manager.GetNetworkManager().PlayerManager.PlayerNameChanged += OnPlayeNameChanged;
        }

        void OnPlayeNameChanged()
        {
            DirtyPlayers();
        }

        protected void OnPlayersChanged(IGamePlayer obj)
        {
            DirtyPlayers();
        }

        private void DirtyPlayers()
        {
            m_PlayersDirty = true;
        }

        protected void DeregisterListeners()
        {
            // While the application is quitting, the network manager is not touched and the
            // handlers are left subscribed.
            if (Manager.ApplicationQuitting)
            {
                return;
            }
            Manager.GetNetworkManager().PlayerManager.PlayerAdded -= OnPlayersChanged;
            Manager.GetNetworkManager().PlayerManager.PlayerRemoved -= OnPlayersChanged;
            Manager.GetNetworkManager().PlayerManager.PlayerNameChanged -= OnPlayeNameChanged;
        }

        void UpdatePlayersList()
        {
            // Each rebuild clears every element and then creates one new element per player, so no
            // element from an earlier rebuild is reused.
            m_PlayersListUi.ClearList();

            var players = m_ShowLocalPlayers
                ? Manager.GetNetworkManager().PlayerManager.AllPlayers
                : Manager.GetNetworkManager().PlayerManager.RemotePlayers;

            foreach (var player in players)
            {
                var element = m_PlayersListUi.NewListElement().GetComponent<PlayerListElementUi>();
                element.SetListElementData(player);
            }
        }
    }
}
