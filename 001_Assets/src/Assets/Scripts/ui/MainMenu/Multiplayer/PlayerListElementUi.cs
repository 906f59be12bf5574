/*
 * A row in a player list that shows one player's identifier and a kick button, which asks the
 * Manager to kick that player. The name is drawn again whenever data is set and on each enable,
 * and a null player shows an empty name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.MainMenu.Multiplayer
{
    internal class PlayerListElementUi : MonoBehaviour
    {
        public Text m_PlayerName;
        public PrefabButton m_KickButton;

        protected IGamePlayer m_GamePlayer;

        public void SetListElementData(IGamePlayer listElementData)
        {
            m_GamePlayer = listElementData;
            UpdateUi();
        }

        public IGamePlayer GetItemData()
        {
            return m_GamePlayer;
        }

        void Awake()
        {
            m_KickButton.Button.onClick.AddListener(OnKick);
        }

        private void OnKick()
        {
            Manager.Get().DoKickPlayer(m_GamePlayer);
        }

        void OnEnable()
        {
            // The kick label is localised again on every enable.
            m_KickButton.ButtonText.text = TextManager.GetLoc("MP_KICK");
            UpdateUi();
        }

        private void UpdateUi()
        {
            m_PlayerName.text = m_GamePlayer != null ? m_GamePlayer.PlayerIdent : string.Empty;
        }
    }
}
