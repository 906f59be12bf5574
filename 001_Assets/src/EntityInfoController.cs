/*
 * Drives the entity info panel for the selected entity: it fills the panel's image and texts,
 * rebuilds its custom UI pieces and refreshes the panel when the shown entity is scanned.
 * Selecting an entity fills the panel and then sets DisplayedEntity, whose setter moves the
 * Scanned subscription from the old entity to the new one. Deselecting hides the panel only when
 * the deselected entity is the displayed one, and leaves DisplayedEntity and its subscription in
 * place.
 */
using UnityEngine;


public class EntityInfoController
{
    private readonly UiPrefabContainer m_EntityInfoPanel;

    private UID _displayedEntity;

    public EntityInfoController(UiPrefabContainer entityInfoPanel)
    {
        m_EntityInfoPanel = entityInfoPanel;
    }

    public UID DisplayedEntity
    {
        get { return _displayedEntity; }
        set
        {
            // EntityChanged runs before the field is overwritten so that it still receives the
            // previous entity to unsubscribe from.
            if (_displayedEntity != value)
                EntityChanged(value, _displayedEntity);

            _displayedEntity = value;
        }
    }

    private void PopulatePanelInfo(EntityInfoPanel entityInfoPanel, UIEntityInfo eInfo, AIEntity aiEntity)
    {
        if (entityInfoPanel.SetAiEntity(aiEntity))
        {
            //PanelInfo updated ai Info. Clear the logo
            entityInfoPanel.SetImage(null); 
        }
        else
        {
            // Falls back to the UI manager's unknown logo when there is no UIEntityInfo or it has
            // no image.
            entityInfoPanel.SetImage(eInfo != null && eInfo.m_Image != null ? eInfo.m_Image : Manager.GetUIManager().m_UnknownLogoSprite);
        }

        if (eInfo != null)
        {
            entityInfoPanel.SetSummaryText(eInfo.GetSummary());
            entityInfoPanel.SetDetailText(eInfo.GetDescription());
        }
        else
        {
            entityInfoPanel.SetSummaryText(string.Empty);
            entityInfoPanel.SetDetailText(string.Empty);
        }
    }

    public bool ShowInfoForEntity(UiPrefabContainer entityInfoPanelContainer, UID uid)
    {
        var entityInfoPanel = entityInfoPanelContainer.GetComponentInInstance<EntityInfoPanel>(true);

        var eInfo = uid.GetComponent<UIEntityInfo>();

        if (!entityInfoPanelContainer.gameObject.activeSelf)
        {
            entityInfoPanelContainer.gameObject.SetActive(true);
        }

        PopulatePanelInfo(entityInfoPanel, eInfo, uid.GetComponent<AIEntity>());
        // Old custom pieces are destroyed before new ones are added, so a refresh after a scan
        // does not duplicate them.
        entityInfoPanel.DestroyCustomUis();

        var entityUis = uid.gameObject.GetInterfacesInChildren<IEntityUi>();

        foreach (var entityUi in entityUis)
        {
            // An IEntityUi may return null, in which case it adds nothing to the panel.
            var ui = entityUi.CreateUi();

            if (ui != null)
            {
                entityInfoPanel.AddCustomUi(ui);
            }
        }

        {
            // An entity tied to a quest element also gets a quest link UI, instantiated from the
            // UI manager's template and added after the other custom pieces.
            var qe = Manager.GetQuestManager().GetQuestElement(uid);
            if (qe)
            {
                var i = Object.Instantiate(Manager.GetUIManager().m_EntityInfoQuestLinkUi);
                i.QuestElement = qe;
                i.gameObject.SetActive(true);

                entityInfoPanel.AddCustomUi(i.transform as RectTransform);
            }
        }

        // Always true, so OnEntitySelected always updates DisplayedEntity.
        return true;
    }

    private bool ShowInfoForEntity(UID uid)
    {
        return ShowInfoForEntity(m_EntityInfoPanel, uid);
    }

    public void OnEntitySelected(UID uid)
    {
        if (ShowInfoForEntity(uid))
        {
            DisplayedEntity = uid;
        }
    }


    private void RegisterForScanEvent(UID uid)
    {
        if (uid != null)
        {
            var aiEntity = uid.GetComponent<AIEntity>();

            if (aiEntity != null)
            {
                aiEntity.RegisterEventCallback(AIEventNotification.Scanned, AiEntityScannedDelegate);
            }
        }
    }

    private void UnregisterScanEvent(UID uid)
    {
        if (uid != null)
        {
            var aiEntity = uid.GetComponent<AIEntity>();

            if (aiEntity != null)
            {
                aiEntity.UnRegisterEventCallback(AIEventNotification.Scanned, AiEntityScannedDelegate);
            }
        }
    }

    private void AiEntityScannedDelegate(AIEntity _target, AIEventNotification _event)
    {
        // A scan refreshes only a visible panel; a hidden panel is filled again on the next
        // selection.
        if (m_EntityInfoPanel.gameObject.activeSelf)
        {
            ShowInfoForEntity(DisplayedEntity);
        }
    }

    private void EntityChanged(UID newUid, UID oldUid)
    {
        RegisterForScanEvent(newUid);
        UnregisterScanEvent(oldUid);
    }

    public void OnEntityDeselected(UID uid)
    {
        if (DisplayedEntity == uid)
        {
            if (m_EntityInfoPanel.gameObject.activeSelf)
            {

                m_EntityInfoPanel.gameObject.SetActive(false);
            }
        }
    }

    public void Hide()
    {
        m_EntityInfoPanel.gameObject.SetActive(false);
    }

    public bool IsPanelVisible()
    {
        return m_EntityInfoPanel != null && m_EntityInfoPanel.gameObject.activeSelf;
    }

    /// <summary>
    /// Returns null when the panel has no AIEntityInfoUi; otherwise returns the transform of its
    /// scan button.
    /// </summary>
    public Transform GetScanForInfoButton()
    {
        var ainfoUi = m_EntityInfoPanel.GetComponentInChildren<AIEntityInfoUi>();

        if (!ainfoUi)
            return null;

        return ainfoUi.m_ScanButton.Button.transform;
    }
}
