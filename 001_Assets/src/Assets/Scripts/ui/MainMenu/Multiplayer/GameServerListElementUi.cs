/*
 * A row in the server browser list that displays one GameMatchInfo: server name, version, player
 * count, ping, and icons for four server options. Data arrives through SetListElementData, which
 * assigns the GameMatchInfo property, and that setter redraws the whole row only when a different
 * instance is assigned. The option icons and the modded marker are read from the match's server
 * flags with SrNetworkManager.IsSet. Ping is refreshed every frame in Update because it can change
 * on the same instance without a new assignment.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.MainMenu.Multiplayer
{
    internal class GameServerListElementUi : ListElementUi<GameMatchInfo>, IToolTipQuery
    {
        public Text m_ServerName;
        public Text m_PingText;
        public Text m_PlayersText;
        public Text m_VersionText;
        public Image m_PasswordImg;
        public Image m_IronmanModeImg;
        public Image m_UberDamageImg;
        public Image m_PauseImg;

        private GameMatchInfo m_GameMatchInfo;

        /// <summary>
        /// This and the flag properties below read m_GameMatchInfo directly, so they need data to
        /// be assigned before they are used.
        /// </summary>
        protected Version ServerVersion { get { return m_GameMatchInfo.GameMatch.GetServerVersion(); } }

        protected string ServerName { get { return m_GameMatchInfo.GameMatch.GetServerName(); } }

        protected bool IronmanMode
        {
            get { return SrNetworkManager.IsSet(BroadcastServerOptions.IronmanMode, m_GameMatchInfo.GameMatch.GetServerFlags()); }
        }

        protected bool UberDamage
        {
            get { return SrNetworkManager.IsSet(BroadcastServerOptions.UberDamage, m_GameMatchInfo.GameMatch.GetServerFlags()); }
        }

        protected bool RealtimeWithPause
        {
            get { return SrNetworkManager.IsSet(BroadcastServerOptions.RealtimeWithPause, m_GameMatchInfo.GameMatch.GetServerFlags()); }
        }

        protected bool PasswordProtected
        {
            get { return SrNetworkManager.IsSet(BroadcastServerOptions.RequiresPassword, m_GameMatchInfo.GameMatch.GetServerFlags()); }
        }

        protected bool Modded
        {
            get { return SrNetworkManager.IsSet(BroadcastServerOptions.Modded, m_GameMatchInfo.GameMatch.GetServerFlags()); }
        }

        public GameMatchInfo GameMatchInfo
        {
            get { return m_GameMatchInfo; }
            set
            {
                // This is a reference comparison. Assigning the same instance again skips the
                // redraw, so only the ping (refreshed in Update) follows changes made inside that
                // instance.
                if (m_GameMatchInfo != value)
                {
                    m_GameMatchInfo = value;
                    OnValueChanged();
                }
            }
        }

        void OnValueChanged()
        {
            UpdateUi();
        }

        void Update()
        {
            UpdatePing();
        }

        void UpdateUi()
        {
            // An incompatible server is drawn in the tertiary colour and its button is made
            // non-interactable, so it cannot be clicked.
            var compatible = SrNetworkManager.Compatible(m_GameMatchInfo.GameMatch);
            if (compatible)
            {
                m_ServerName.color = m_VersionText.color = m_PlayersText.color = SrColors.Primary;
            }
            else
            {
                m_ServerName.color = m_VersionText.color = m_PlayersText.color = SrColors.Tertiary;
            }
            m_Button.interactable = compatible;
            // A modded server gets a trailing asterisk: "V", then the formatted version, then "*".
            m_VersionText.text = string.Format("V{0}{1}", Manager.FormatVersion(ServerVersion), Modded ? "*" : string.Empty);
            m_ServerName.text = ServerName;
            m_PlayersText.text = string.Format("{0}/{1}", m_GameMatchInfo.GameMatch.GetCurrentPlayers(), m_GameMatchInfo.GameMatch.GetMaxPlayers());
            m_PasswordImg.color = GetColor(PasswordProtected);
            m_IronmanModeImg.color = GetColor(IronmanMode);
            m_UberDamageImg.color = GetColor(UberDamage);
            m_PauseImg.color = GetColor(RealtimeWithPause);

            UpdatePing();
        }

        void UpdatePing()
        {
            // A ping equal to PingUnknown (int.MinValue) is shown as "---" instead of a number.
            m_PingText.text = m_GameMatchInfo.GetPing() != GameMatchInfo.PingUnknown ? m_GameMatchInfo.GetPing().ToString() : "---";
        }

        Color GetColor(bool optionEnabled)
        {
            return optionEnabled ? SrColors.Primary : SrColors.Tertiary;
        }

        public override void SetListElementData(GameMatchInfo listElementData)
        {
            GameMatchInfo = listElementData;
        }

        public override GameMatchInfo GetItemData()
        {
            return GameMatchInfo;
        }

        /// <summary>
        /// The tooltip uses the Version's own string form rather than Manager.FormatVersion, and it
        /// appends " (MODDED)" for modded servers.
        /// </summary>
        public string GetToolTipText(GameObject go)
        {
            var toolTipText = string.Format("{0} {1}{2}", ServerName, ServerVersion,
                Modded ? " (MODDED)" : string.Empty);
            return toolTipText;
        }
    }
}
