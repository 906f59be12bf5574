/*
 * Models a fast-travel relay beacon: the player activates it by interacting, after which it shows
 * its active mesh and looping animation, updates its map icon, becomes the respawn beacon and can
 * receive teleported entities at its spawn points. Activation goes through the Activated setter,
 * which on a host sends an RPC and stores the flag. DoSetActivated applies the visible and
 * game-state effects, and it is what RelayBeaconManager.SetBeaconState calls when a network state
 * arrives. Each beacon registers itself with RelayBeaconManager in Start and snapshots its
 * starting state, which OnReset later restores through FromSave. Boss beacons, those with a
 * non-negative index, are hidden at start and again on reset.
 */
using UnityEngine;
using System;
using Assets.Scripts.ui;

public class RelayBeacon : MonoBehaviour, BasicInteractable.IBasicInteractableExtension, InfoManager.IGetMapToolTipText, ILoadSave, IEntityUi, Assets.Scripts.ui.IToolTipQuery, UIEntityInfo.IInfoProvider
{
    public delegate void OnFastTravelDelegate(RelayBeacon r);

    /// <summary>
    /// Raised with this beacon as the last step of TeleportEntityHere, after the entity has been
    /// moved and the camera retargeted.
    /// </summary>
    public event OnFastTravelDelegate OnFastTravel;

    /// <summary>
    /// Index in m_SpawnPoints of the last teleport destination; the next search begins one past it,
    /// so repeated arrivals rotate through the points.
    /// </summary>
    protected int m_LastUsedSpawnPoint = 0;

    public bool m_StartActivated = false;

    /// <summary>
    /// Backing flag for Activated; writing it directly skips both the network call in the setter
    /// and the visual update in DoSetActivated.
    /// </summary>
    bool m_Activated = false;

    [Tooltip("-1 = regular beacon")]
    public int m_BossBeaconIndex = -1;

    public Transform m_InactiveMesh;
    public Transform m_ActiveMesh; 
    public Animation m_Animation;

    /// <summary>
    /// Icon instance currently parented under this beacon, or null when the district hides the
    /// beacon from the map.
    /// </summary>
    DMMapIcon m_MapIcon;

    public Transform[] m_SpawnPoints;

    /// <summary>
    /// Captured at the end of Start, after the initial activation and boss hiding, so OnReset
    /// returns the beacon to its starting state.
    /// </summary>
    SaveComponentBase m_DefaultState;

    /// <summary>
    /// Arrival radius from CalculateArrivalDistance, the farthest spawn point plus 0.1, used by
    /// AtSpawnPoint.
    /// </summary>
    float m_Distance;

    IOnOffState m_IOnOff;

    UID m_Uid;

    public class SaveRelayBeacon : SaveComponentBase 
    {
        public bool m_IsActive;
        public bool m_IsRespawnBeacon;

        public SaveRelayBeacon()
        {

        }

        public SaveRelayBeacon(RelayBeacon parent)
        {
            m_IsActive           = parent.IsActive();
            // True only when the manager's current respawn beacon is this exact object.
            m_IsRespawnBeacon    = RelayBeaconManager.Get().RespawnBeacon == parent;
        }
    };

    public void FromSave(SaveComponentBase _parent)
    {
        SaveRelayBeacon saveData = (SaveRelayBeacon)_parent;

        // B64841: Seems like we should not rely on, or be aware of, state of
        // respawn beacon in save state.  Just state of 'Activated'.
        if (saveData.m_IsActive != IsActive())
        {
            // Runs only when the saved flag differs from the current one. On a host, setting
            // Activated here also sends the RPC. An activated beacon then goes straight to the
            // loop animation, without the opening one.
            Activated = saveData.m_IsActive;
            m_ActiveMesh.gameObject.SetActive(Activated);
            m_InactiveMesh.gameObject.SetActive(!Activated);
            if(Activated) m_Animation.Play("Beacon_Loop");
        }

        // B64841
        //Don't revert this beacon to now be no longer be the spawn beacon (such as when a reload happens in
        //ex: Cluster mission in The Hive killing the most recent activated beacon in the Hive
        if (saveData.m_IsRespawnBeacon)
        {
            // B63206/B63540 Keep correct respawn beacon
            RelayBeaconManager.Get().RespawnBeacon = this;
        }
    }

    public SaveComponentBase CreateSave()
    {
        return new SaveRelayBeacon(this);
    }

    /// <summary>
    /// Regular beacons keep the default of -1; any index of 0 or above marks a boss beacon, which
    /// GetBossBeacon looks up by that index.
    /// </summary>
    public bool IsBossBeacon
    {
        get
        {
            return m_BossBeaconIndex >= 0;
        }
    }
    /// <summary>
    /// Looked up once on first use and cached in m_Uid.
    /// </summary>
    private UID Uid
    {
        get
        {
            if (m_Uid == null)
                m_Uid = GetComponent<UID>();
            return m_Uid;
        }
    }


    public bool Activated
    {
        get
        {
            return m_Activated;
        }
        set
        {
            if (false == SrNetworkManager.RemoteClient && NetworkGameManager.Get() != null)
            {
                // On a host with a network manager, every assignment is broadcast, even one that
                // does not change the value.
                NetworkGameManager.Get().CallRpcSetRelayBeaconState(value, Uid.GetSUID());

                //###HACK if we are activating the beacon locally,
                //We want this beacon to update the game state before the remote machine
                if (m_Activated == false)
                {
                    // The autosave runs only on a false-to-true change while a game is in
                    // progress, and it runs before m_Activated is updated.
                    if (value && Manager.ptr.GameInProgress)
                    {
                        //The game could save before being fully activated because the game state is not updated
                        //until after the InvokeOnRelayBeaconActivated event is invoked
                        Manager.ptr.AutoSave();
                    }
                }
            }

            // On a remote client, or with no NetworkGameManager, only the flag changes; meshes,
            // icon and activation events come from DoSetActivated.
            m_Activated = value;
        }
    }

    /// <summary>
    /// Call to trigger network syncing rather than changing the variable directly from the network
    /// </summary>
    public void DoSetActivated(bool val)
    {
        // The flag is stored first so that UpdateIcon below picks the active or inactive icon
        // template.
        m_Activated = val;

        if(m_IOnOff != null)
            m_IOnOff.ChangeOnOffState(m_Activated);

        UpdateIcon();

        m_ActiveMesh.gameObject.SetActive(m_Activated);
        m_InactiveMesh.gameObject.SetActive(!m_Activated);
    
        if (m_Activated)
        {
            // The opening animation plays once, and the loop is queued to follow it.
            m_Animation.Play("Beacon_Open");
            m_Animation.PlayQueued("Beacon_Loop");
        }

        // B58220: Data Hub objective was not updating
        if (Manager.ptr.GameInProgress && m_Activated)
        {
            // Fires only when activating during a game; deactivating leaves the manager's respawn
            // beacon unchanged.
            RelayBeaconManager.Get().InvokeOnRelayBeaconActivated(this);
            SetRespawnBeacon();
        }
    }

    public bool IsRespawnBeacon()
    {
        return RelayBeaconManager.Get().RespawnBeacon == this;
    }

    public void SetRespawnBeacon()
    {
        RelayBeaconManager.Get().RespawnBeacon = this;
    }

    private void Awake()
    {
        SaveGame.OnReset += OnReset;
        // Computed in Awake so the radius exists before any AtSpawnPoint query.
        CalculateArrivalDistance();
    }

    private void CalculateArrivalDistance()
    {
        foreach (var point in m_SpawnPoints)
        {
            // Example: spawn points 2.0 and 3.5 units away give a maximum of 3.5, which becomes
            // 3.6 after the epsilon; with no spawn points the radius stays at 0.1.
            m_Distance = Mathf.Max((point.position - transform.position).magnitude, m_Distance);
        }
        // Small epsilon in there to avoid Oh Dear no spawnpoints are close...
        m_Distance += 0.1f;
    }

    private void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;
    }

    /// <summary>
    /// Only pass 0 acts. Boss beacons are hidden again, and the snapshot taken in Start is replayed
    /// through FromSave.
    /// </summary>
    private void OnReset(int pass, bool lastPass)
    {
        // use base state.  This should only occur after all modifications are canceled
        if (pass == 0)
        {
            if (m_BossBeaconIndex >= 0)
                gameObject.SetActive(false);
         
            FromSave(m_DefaultState);
        }
    }

    private void Start()
    {
        // May be null; DoSetActivated checks before using it.
        m_IOnOff = Radical.GetInterface<IOnOffState>(gameObject);

        // The Contains check prevents a beacon from being listed twice.
        if (!RelayBeaconManager.Get().m_Beacons.Contains(this))
        {
            RelayBeaconManager.Get().m_Beacons.Add(this);
        }

   
        // If m_StartActivated is set while a game is in progress, this also raises the activation
        // event and makes this beacon the respawn beacon.
        DoSetActivated(m_StartActivated);
        if (m_BossBeaconIndex >= 0)
            gameObject.SetActive(false);

        m_DefaultState = CreateSave();
    }

    public bool IsActive()
    {
        return Activated;
    }

    public bool IsInteractable(AIEntity aie)
    {
        // A beacon can be interacted with only while inactive; finishing the interaction activates
        // it, and cancelling changes nothing.
        return !Activated;
    }

    public void InteractionStart(AIEntity aie)
    {
    }

    public void InteractionLogic(AIEntity aie)
    {
    }

    public void InteractionEnd(AIEntity aie)
    {
        Activated = true;
    }

    public void InteractionCancel(AIEntity aie)
    {
        //Nothing canceleable
    }

    public bool ShouldFinishInteraction(AIEntity aie)
    {
        return false;
    }

    public void ApplyNonInteractive()
    {
    }

    /// <summary>
    /// Editor-only drawing: a line from each assigned spawn point to the beacon, plus short up and
    /// forward lines showing the spawn orientation.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (m_SpawnPoints != null)
        {
            for (int i = 0; i < m_SpawnPoints.Length; i++)
            {
                if(m_SpawnPoints[i] != null)
                {
                    Gizmos.color = Color.cyan;
                    VelleZo.DrawGizmoLine(m_SpawnPoints[i].position, transform.position, Color.cyan, DebugLineType.StatePatrol);
                    Color l_GoodUpVectorColor = new Color(0.7f, 1.0f, 1.0f);
                    VelleZo.DrawGizmoLine(m_SpawnPoints[i].position, m_SpawnPoints[i].position + Vector3.up, l_GoodUpVectorColor, DebugLineType.StatePatrol);
                    VelleZo.DrawGizmoLine(m_SpawnPoints[i].position, m_SpawnPoints[i].position + m_SpawnPoints[i].forward, l_GoodUpVectorColor, DebugLineType.StatePatrol);
                }
            }
        }
    }

    public string GetToolTipText(GameObject go)
    {
        if (Activated)
            return TextManager.GetLoc("TOOLTIP_RELAYBEACON");
        else
            return TextManager.GetLoc("TOOLTIP_RELAYBEACON_NOT_ACTIVATED");
    }

    public string GetDescription()
    {
        return TextManager.GetLoc("INFO_DESC_RELAYBEACON");
    }

    public string GetSummary()
    {
        return "";
    }

    public int GetOrderOffset()
    {
        return 0;
    }

    /// <summary>
    /// Returns null while the beacon's district has not been entered, the location icon while
    /// inactive, and the beacon icon once active.
    /// </summary>
    DMMapIcon GetBeaconIconTemplate()
    {
        if (!ProgressionManager.Get().HasEnteredDistrict(TileMap.Get().GetDistrict(transform.position)))
        {
            return null;
        }
        else if (!Activated)
        {
            return AIWorld.Get().m_MapIconBeaconLocation;
        }
        else
        {
            return AIWorld.Get().m_MapIconBeacon;
        }
    }

    public void UpdateIcon()
    {
        if (m_MapIcon != null)
        {
            // The old icon is unparented and destroyed before a replacement is chosen, so at most
            // one icon hangs under the beacon.
            m_MapIcon.transform.SetParent(null);
            Manager.Destroy(m_MapIcon.gameObject);
            m_MapIcon = null;
        }
        
        DMMapIcon iconTemplate = GetBeaconIconTemplate();

        if (iconTemplate == null)        
            return;

        m_MapIcon = Instantiate(iconTemplate, Vector3.zero, Quaternion.identity) as DMMapIcon;

        if (m_MapIcon != null)
        {
            // Passing false for worldPositionStays keeps the icon at the beacon's local origin
            // instead of the world origin where it was created.
            m_MapIcon.transform.SetParent(gameObject.transform, false);                        
        }
    }
    public RectTransform CreateUi()
    {
        // Returns null after logging when the UI prefab cannot be instantiated; otherwise the new
        // UI is bound to this beacon.
        RelayBeaconUi entityInstance = Instantiate(Manager.GetUIManager().m_RelayBeaconEntityUi);
        if (entityInstance == null)
        {
            Debug.LogError("Unable to instantiate RelayBeaconUi");
            return null;
        }

        entityInstance.RelayBeacon = this;

        return entityInstance.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Picks a spawn point, teleports the entity there and points the camera at it. The loading
    /// screen is shown only when the game camera is enabled, and the fast-travel tutorial message
    /// is delivered only once.
    /// </summary>
    public void TeleportEntityHere(AIEntity aiEntity)
    {
        // get the spawn point
        m_LastUsedSpawnPoint = GetBestTeleportPointIdx(aiEntity.transform);
        var spawnPoint = m_SpawnPoints[m_LastUsedSpawnPoint];

        //Teleport
        aiEntity.Teleport(spawnPoint, true, true);
        Manager.GetCamera().Follow(aiEntity.transform);

        if (Manager.ptr.GameCameraEnabled())
        {
            Manager.ptr.DoShowLoadingScreenForMeshes(spawnPoint.position);
        }

        // Show the story tutorial if needed
        if (!RelayBeaconManager.Get().FastTravelMessageDelivered())
        {
            RelayBeaconManager.Get().DeliverFastTravelMessage();
        }

        // Post to event
        if (OnFastTravel != null)
        {
            OnFastTravel(this);
        }
    }

    /// <summary>
    /// Example with three points and last used 1: candidates are 2, 0, then 1. The first one with
    /// no character or car collider wins. If all are blocked, the third candidate, which is the
    /// last used point, is returned.
    /// </summary>
    protected int GetBestTeleportPointIdx(Transform t)
    {
        //find first SpawnPoint
        for (int i = 1; i <= m_SpawnPoints.Length; ++i)
        {
            int indexAfterMod = (m_LastUsedSpawnPoint + i) % m_SpawnPoints.Length;
            bool noCollider = !Utils.CheckCollider(m_SpawnPoints[indexAfterMod], t, AIWorld.m_CharacterAndCars);
            if (noCollider || i == m_SpawnPoints.Length)
            {
                return indexAfterMod;
            }
        }
        //  Not Reached.
        return -1;
    }

    public Transform GetBestTeleportPointTransform(Transform t)
    {
        int index = GetBestTeleportPointIdx(t);
        return m_SpawnPoints[index];
    }

    public bool IsInSameDistrict(AgentAI agentAi)
    {
        return GetDistrict() == TileMap.Get().GetDistrict(agentAi.GetPosition());
    }

    public District GetDistrict()
    {
        return TileMap.Get().GetDistrict(transform.position);
    }

    /// <summary>
    /// Compares squared lengths so no square root is needed.
    /// </summary>
    public bool AtSpawnPoint(AIEntity aiEntity)
    {
        Vector3 v3 = transform.position - aiEntity.GetPosition();
        return v3.sqrMagnitude < m_Distance * m_Distance;
    }

    /// <summary>
    /// Same three cases as GetBeaconIconTemplate: null for a district not yet entered, otherwise
    /// the text for the inactive or active state.
    /// </summary>
    public string GetMapToolTipText()
    {
        if (!ProgressionManager.Get().HasEnteredDistrict(TileMap.Get().GetDistrict(transform.position)))
        {
            return null;
        }
        else if (!Activated)
        {
            return TextManager.GetLoc("TOOLTIP_RELAYBEACON_NOT_ACTIVATED");
        }
        else
        {
            return TextManager.GetLoc("TOOLTIP_RELAYBEACON");
        }
    }

    public string GetMapLegendText()
    {
        return GetMapToolTipText();
    }

    //! Is currently selected by the player.
    internal bool IsSelected()
    {
        // Selection state is read from the UID component.
        return Uid.IsSelected;
    }
}
