/*
 * Drives the in-game map menu panel. It reaches the map widgets through a MissionMapUi instance
 * held in a prefab container, and reacts to clicks and mouse moves reported by the map camera
 * view. A click does one of two things: when the custom ping toggle is on, it drops a custom ping
 * for the local player at the ground hit point; otherwise it shows the entity info panel for the
 * first hit on a map layer. Mouse moves turn hits into text for a tooltip that the panel takes
 * from the UI manager on each enable and destroys on disable. The panel also receives agent
 * selector events and centres the map camera on the chosen agent.
 */
using System.Linq;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.ui.Map
{
    public class MapPanelUi : MenuPanelUi, IAgentSelectorEvents
    {
        public UiPrefabContainer m_MissionMapUiContainer;
        /// <summary>
        /// Only clicks with this mouse button place a custom ping; while the ping toggle is on,
        /// other buttons just hide the info panel.
        /// </summary>
        public PointerEventData.InputButton m_CustomPingButton;

        /// <summary>
        /// Created fresh in OnMenuPanelEnable and destroyed in OnMenuPanelDisable, so it refers to
        /// a live tooltip only while the panel is enabled.
        /// </summary>
        protected ToolTipUi m_MapCameraViewToolTip;

        /// <summary>
        /// The other map widget properties below all go through this lookup, which searches the
        /// container's instance on every access, inactive components included.
        /// </summary>
        public MissionMapUi MissionMapUi
        {
            get { return m_MissionMapUiContainer.GetComponentInInstance<MissionMapUi>(true); }
        }
        
        public MapCameraViewUi MapCameraViewUi
        {
            get { return MissionMapUi.MapCameraViewUi; }
        }

        public UiPrefabContainer MapEntityInfoPanelContainer
        {
            get { return MissionMapUi.MapEntityInfoPanelContainer; }
        }

        public PrefabToggle SetCustomPingToggle
        {
            get { return MissionMapUi.SetCustomPingToggle; }
        }

        public PrefabButton ClearAllPingsButton
        {
            get { return MissionMapUi.ClearAllPingsButton; }
        }

        public PrefabButton ShowLegend
        {
            get { return MissionMapUi.ShowLegend; }
        }

        public RectTransform MapLegend
        {
            get { return MissionMapUi.MapLegend; }
        }

        public LocationTextUi LocationTextUi
        {
            get { return MissionMapUi.LocationText; }
        }

        /// <summary>
        /// Looked up among children on each access, inactive ones included, so it uses the first
        /// QuestDetailsUi found under the panel.
        /// </summary>
        public UnityEngine.UI.Button PingButton
        {
            get { return gameObject.GetComponentInChildren<QuestDetailsUi>(true).PingButton; }
        }

        public QuestDetailsUi QuestDetailsUi
        {
            get { return gameObject.GetComponentInChildren<QuestDetailsUi>(true); }
        }

        public EntityInfoPanel EntityInfoPanel
        {
            get { return MapEntityInfoPanelContainer.GetComponentInInstance<EntityInfoPanel>(true); }
        }

        /// <summary>
        /// Null when no quest list item under the panel holds a back-button element.
        /// </summary>
        public GameObject QuestBackButton
        {
            get
            {
                var questListUiListItem = FindQuestListItemUiOfType<QuestListUi.QuestElementBackButton>();
                return (questListUiListItem != null) ? questListUiListItem.gameObject : null;
            }
        }

        public GameObject GetQuestButton(int id)
        {
            var questListUiListItem = FindQuestListItemUi(id);
            return (questListUiListItem != null) ? questListUiListItem.gameObject : null;
        }

        /// <summary>
        /// Returns the first child list item whose data is of type T, or null.
        /// GetComponentsInChildren is called without includeInactive here, so inactive items are
        /// skipped.
        /// </summary>
        public QuestListItemUi FindQuestListItemUiOfType<T>() where T : QuestElement
        {
            foreach (var questListItemUi in GetComponentsInChildren<QuestListItemUi>())
            {
                var questListItemData = questListItemUi.GetItemData();
                if (questListItemData != null && questListItemData is T)
                {
                    return questListItemUi;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on the element's m_ID; if IDs repeat, the first item in hierarchy order wins.
        /// </summary>
        public QuestListItemUi FindQuestListItemUi(int id)
        {
            foreach (var questListItemUi in GetComponentsInChildren<QuestListItemUi>())
            {
                var questListItemData = questListItemUi.GetItemData();
                if (questListItemData != null && questListItemData.m_ID == id)
                {
                    return questListItemUi;
                }
            }

            return null;
        }


        /// <summary>
        /// Runs once when the panel wakes. The legend starts hidden, so the label that Localise
        /// later sets reads as the show text.
        /// </summary>
        protected override void MenuPanelAwake()
        {
            MapCameraViewUi.MapClickedEvent += MapCameraViewUiOnMapClickedEvent;
            MapCameraViewUi.MouseMoveEvent += MapCameraViewUiOnMouseMoveEvent;
            ClearAllPingsButton.Button.onClick.AddListener(ClearAllPings);

            ShowLegend.Button.onClick.AddListener(OnShowLegend);
            MapLegend.gameObject.SetActive(false);

            base.MenuPanelAwake();
        }

        /// <summary>
        /// Called on every enable so the labels follow the current language.
        /// </summary>
        private void Localise()
        {
            SetCustomPingToggle.ToggleText.text = TextManager.GetLoc("SET_CUSTOM_PING", true, false);
            ClearAllPingsButton.ButtonText.text = TextManager.GetLoc("CLEAR_ALL_PINGS", true, false);
            UpdateShowMapLegendButton();
        }

        private void OnShowLegend()
        {
            // Flips the legend's visibility, then relabels the button to match the new state.
            MapLegend.gameObject.SetActive(!MapLegend.gameObject.activeSelf);
            UpdateShowMapLegendButton();
        }

        private void UpdateShowMapLegendButton()
        {
            if (MapLegend.gameObject.activeSelf)
            {
                ShowLegend.ButtonText.text = TextManager.GetLoc("HIDE_LEGEND", true, false);
            }
            else
            {
                ShowLegend.ButtonText.text = TextManager.GetLoc("SHOW_LEGEND", true, false);
            }
        }

        protected override void MenuPanelStarted()
        {
            base.MenuPanelStarted();

            ConfigureAgentSelectorPanel();
        }

        /// <summary>
        /// Registers this panel as the selector's event receiver. GetComponentInChildren ignores
        /// inactive children here, so a selector that is inactive at start is left unwired.
        /// </summary>
        private void ConfigureAgentSelectorPanel()
        {
            var agentSelectorPanel = GetComponentInChildren<AgentSelectorPanelUi>();
            if (agentSelectorPanel != null)
            {
                agentSelectorPanel.AgentSelectorEvents = this;
            }
        }

        /// <summary>
        /// Prefers the first hit on the Ground layer, in array order. If no hit is on that layer,
        /// it falls back to the first hit of any layer; an empty array makes First throw.
        /// </summary>
        private Vector3 FirstGroundHitPoint(RaycastHit[] hits)
        {
            int groundLayer = LayerMask.NameToLayer("Ground");
            foreach (RaycastHit raycastHit in hits.Where(raycastHit => raycastHit.collider.gameObject.layer == groundLayer))
            {
                return raycastHit.point;
            }
            return hits.First().point;
        }

        /// <summary>
        /// With the ping toggle on, the info panel is hidden, and a click with m_CustomPingButton
        /// plays the ping sound and creates a ping for the local player. With the toggle off, the
        /// click selects whatever map entity was hit.
        /// </summary>
        void MapCameraViewUiOnMapClickedEvent(object sender, MapViewClickEventArgs eventArgs)
        {
            if (SetCustomPingToggle.Toggle.isOn)
            {
                MapEntityInfoPanelContainer.gameObject.SetActive(false);
                if (eventArgs.Button == m_CustomPingButton)
                {
                    Manager.GetAudioManager().Play(Manager.GetAudioManager().m_MapSetPing);
                    SrGamePlayer srGamePlayer = Manager.GetNetworkManager().PlayerManager.GetLocalPlayer();
                    srGamePlayer.CreateCustomPing(FirstGroundHitPoint(eventArgs.Hits));
                }
            }
            else
            {
                UpdatedSelectedObjectInfo(eventArgs.Hits);
            }
        }

        /// <summary>
        /// Null when no hit lands on a map layer, which the mouse-move handler treats as no
        /// tooltip.
        /// </summary>
        string GetToolTipTextFromHits(RaycastHit[] hits)
        {
            UID uidFromHits = GetUidFromHits(hits);
            return uidFromHits != null
                ? Manager.GetInfoManager()
                    .GetMapToolTipText(uidFromHits)
                : null;
        }

        /// <summary>
        /// Hides the tooltip for null or empty text rather than showing an empty box.
        /// </summary>
        void MapCameraViewUiOnMouseMoveEvent(object sender, MapViewClickEventArgs eventArgs)
        {
            string tooltipText = GetToolTipTextFromHits(eventArgs.Hits);
            if (string.IsNullOrEmpty(tooltipText))
            {
                m_MapCameraViewToolTip.gameObject.SetActive(false);
            }
            else
            {
                m_MapCameraViewToolTip.gameObject.SetActive(true);
                m_MapCameraViewToolTip.ShowToolTip(tooltipText,0);
            }
        }

        /// <summary>
        /// Shows the info panel only when a UID was found and the entity info controller reports
        /// that it filled the panel for that entity. Otherwise the panel is hidden, so clicking
        /// empty ground closes an open panel.
        /// </summary>
        public void UpdatedSelectedObjectInfo(RaycastHit[] hits)
        {
            if (MapEntityInfoPanelContainer == null)
            {
                Debug.LogError("No map entity info panel configured");
                return;
            }

            var uid = GetUidFromHits(hits);
            if (uid != null &&
                Manager.GetUIManager().EntityInfoController.ShowInfoForEntity(MapEntityInfoPanelContainer, uid))
            {
                MapEntityInfoPanelContainer.gameObject.SetActive(true);
            }
            else
            {
                MapEntityInfoPanelContainer.gameObject.SetActive(false);
            }
        }

        static UID GetUidFromHits(RaycastHit[] hits)
        {
            GameObject hitObj = GetGameObjectFromHits(hits);
            return hitObj != null ? UID.FindUID(hitObj.transform) : null;
        }

        /// <summary>
        /// Keeps the hits whose layer DMMap.MapLayer accepts and returns the object of the first
        /// one in array order, or null when none qualify.
        /// </summary>
        static GameObject GetGameObjectFromHits(RaycastHit[] hits)
        {
            System.Collections.Generic.List<RaycastHit> list = hits.ToList().FindAll(x => DMMap.MapLayer(x.collider.gameObject.layer));
            return list.Count > 0 ? list.First().collider.gameObject : null;
        }

        /// <summary>
        /// Goes through the local player object rather than clearing the pings here;
        /// DoClearAllPings is the method that empties the stores.
        /// </summary>
        public void ClearAllPings()
        {
            SrGamePlayer srGamePlayer = Manager.GetNetworkManager().PlayerManager.GetLocalPlayer();
            srGamePlayer.ClearAllPings();
        }

        /// <summary>
        /// Clears both ping stores: the quest manager's pings and the MapPing singleton's list.
        /// </summary>
        public void DoClearAllPings()
        {
            Manager.GetQuestManager().ClearAllPings();
            MapPing.Get().Clear();
        }

        /// <summary>
        /// Detaches the click handler that MenuPanelAwake subscribed.
        /// </summary>
        protected override void MenuPanelDestroyed()
        {
            MapCameraViewUi.MapClickedEvent -= MapCameraViewUiOnMapClickedEvent;
            base.MenuPanelDestroyed();
        }

        /// <summary>
        /// Centres the map camera on the agent object looked up by its class.
        /// </summary>
        public void OnAgentSelected(AgentAI.AgentClass agent)
        {
            MapCameraViewUi.CenterOverAgent(AgentAI.GetAgent(agent));
        }

        public bool IsAgentSelectorEnabled(AgentAI.AgentClass agent)
        {
            return true;
        }

        public bool IsAgentSelected(AgentAI.AgentClass agent)
        {
            return true;
        }

        /// <summary>
        /// The panel can only be opened while the main menu manager reports a game in progress.
        /// </summary>
        public override bool IsAvailable()
        {
            return Manager.GetUIManager().GetMainMenuManager().GameInProgress;
        }

        /// <summary>
        /// Each enable takes a new tooltip from the UI manager and parents it to this panel without
        /// keeping its world position. It is placed last so it draws above the map, and it starts
        /// hidden until the mouse hovers over something.
        /// </summary>
        protected override void OnMenuPanelEnable()
        {
            Localise();

            m_MapCameraViewToolTip = Manager.GetUIManager().GetToolTipUi(true);
            m_MapCameraViewToolTip.transform.SetParent(transform, false);
            m_MapCameraViewToolTip.transform.SetAsLastSibling();
            m_MapCameraViewToolTip.gameObject.SetActive(false);

            // From here on the location text follows the map camera; the sync then aligns the map
            // camera with the game camera as the panel opens.
            MapCameraViewUi.OnCameraMoved += UpdateLocationText;
            MapCameraViewUi.SyncMapCameraToGameCamera();

            //disable any entity info panel in the UI
            MapEntityInfoPanelContainer.gameObject.SetActive(false);
            base.OnMenuPanelEnable();
        }

        void UpdateLocationText(Vector3 worldpos)
        {
            LocationTextUi.CameraWorldPos = worldpos;
        }

        /// <summary>
        /// Reverses OnMenuPanelEnable and destroys this enable's tooltip. Unless the application is
        /// quitting, it also unhooks the location text and copies the map camera back to the game
        /// camera when the user debug option asks for it.
        /// </summary>
        protected override void OnMenuPanelDisable()
        {
            Manager.Destroy(m_MapCameraViewToolTip.gameObject);
            if (!Manager.ApplicationQuitting)
            {
                MapCameraViewUi.OnCameraMoved -= UpdateLocationText;
                m_MapCameraViewToolTip.gameObject.SetActive(false);

                if (DebugOptions.GetUser().m_SyncGameCameraToMap)
                {
                    MapCameraViewUi.SyncGameCameraToMapCamera();
                }
            }
            base.OnMenuPanelDisable();
        }
    }
}
