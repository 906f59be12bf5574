/*
 * Spawns a VIP character at a location found in the hierarchy, optionally with bodyguards, then
 * tracks it by UID so quests can query, ping and describe it. Awake resolves the spawn location
 * and, for under-control spawns, the hijacker provider. PerformAction spawns and configures the
 * entity, then hands it to SetVIP, which hooks death and despawn callbacks and settles the name ID
 * and sex. FromSave respawns from saved data on non-client instances, while NetworkFromSave binds
 * to an existing networked object. Destructor and the event callback release control and pings.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

[System.Serializable]
public class QSpawnVIP : QBase, IQ_GetAIEntity, IQ_Destructable, QRemovePings.IQ_GetPing
{
    /// <summary>
    /// Overrides where GetAIETriggerer starts its upward search; when it is null, the search starts
    /// at the parent.
    /// </summary>
    public Transform m_HijackerRefTransform;
    private IQ_GetAIEntity m_HijackerRef;
    /// <summary>
    /// A non-negative value is forced onto the spawned identity by SetIdentity; in every case the
    /// field is then overwritten with the identity's actual name ID.
    /// </summary>
    [Tooltip( "-1 = random name" )]
    public int m_NameID = -1;
    //ID of VIP sheet
    public int m_VIPToSpawnID;
    /// <summary>
    /// When true and m_NameID is non-negative, loading keeps the designer's name ID instead of the
    /// saved one.
    /// </summary>
    [Tooltip( "Forces the name ID regardless of previous save states." )]
    public bool m_HACKForceUseQuestNameID = false;
    public bool m_AddToPingList = true;
    public VIPType m_type;
    public float m_BribeAmount;
    /// <summary>
    /// Applied in SetVIP only when this instance is not a remote client.
    /// </summary>
    public bool m_AlreadyScanned;
    public bool m_SpawnUnderControl;
    public bool m_FleeOnSpawn;

    /// <summary>
    /// Points at the spawned VIP; it is null before spawning and after the VIP is killed or
    /// despawned.
    /// </summary>
    private UID m_TargetUID;
    /// <summary>
    /// Both means no sex is forced; SetVIP rebuilds the body only when this holds a specific sex
    /// that differs from the wardrobe's.
    /// </summary>
    private WardrobeManager.Sex m_VIPSex;

    [Header( "Will search up to find location if one is not assigned.", order = 0 )]
    public QSelectLocation m_SpawnAtLocation;
    public bool m_SpawnFromFacility = false;
    public int[] m_BodyGuardIDs = new int[0];

    /// <summary>
    /// Checks t itself first and then each ancestor, returning the nearest QSpawnVIP or null.
    /// Unlike the other searches here, it does not stop at a QuestElement.
    /// </summary>
    public static QSpawnVIP SearchUpForQSpawnVIP(Transform t)
    {
        QSpawnVIP qsVip = null;
        while (t != null && qsVip == null)
        {
            qsVip = t.GetComponent<QSpawnVIP>();
            t = t.parent;
        }
        return qsVip;
    }

    public class SaveQSpawnVIP : QSave
    {
        /// <summary>
        /// 0 means no VIP was tracked when saved; FromSave respawns only when this is above 0.
        /// </summary>
        public uint m_VIPID = 0;
        public WardrobeManager.Sex m_VIPSex = WardrobeManager.Sex.Both;
        public int m_NameID = -1;
        public bool m_AddToPingList = true;

        public SaveQSpawnVIP() { }

        public SaveQSpawnVIP(QBase q)
            : base(q)
        {
            QSpawnVIP qqq = (QSpawnVIP)q;

            if (qqq.m_TargetUID != null)
                m_VIPID = qqq.m_TargetUID.GetID();

            m_NameID = qqq.m_NameID;
            m_VIPSex = qqq.m_VIPSex;
            m_AddToPingList = qqq.m_AddToPingList;
        }
    }

    public override QSave ToSave()
    {
        return new SaveQSpawnVIP(this);
    }

    public override void FromSave(QSave a)
    {
        // Stop load process if client
        if (Manager.GetNetworkManager().IsMultiplayerActive() && !Manager.GetNetworkManager().IsMultiplayerServer())
            return;

        base.FromSave(a);

        if (a is SaveQSpawnVIP)
        {
            SaveQSpawnVIP real = (SaveQSpawnVIP)a;

            // The saved name ID wins unless the force flag is set and a designer ID exists. For
            // example, flag true with m_NameID 12 keeps 12, while flag true with -1 still takes
            // the saved value.
            if (!m_HACKForceUseQuestNameID || m_NameID < 0)
            {
                m_NameID = real.m_NameID;
            }
            
            // The saved m_VIPSex is not read; sex is derived from the chosen name ID.
            m_VIPSex = IdentityManager.GetGender( m_NameID );
            m_AddToPingList = real.m_AddToPingList;

            // A VIP is spawned only if one existed at save time and this object is active;
            // PerformAction then applies the restored name ID through SetVIP.
            if (real.m_VIPID > 0 && gameObject.activeInHierarchy)
                PerformAction();
        }
        else
        {
            Debug.LogWarning( "Trying to load SaveQSpawnVIP with invalid info: " + a );
        }
    }

    /// <summary>
    /// Binds to the VIP object passed in instead of spawning one. It reruns the quest link,
    /// identity, bribe and mod setup, but does not spawn bodyguards, set spawn behaviour, hijack or
    /// register death and despawn callbacks.
    /// </summary>
    public void NetworkFromSave(QSave a, NetworkIdentity networkIdentityObj)
    {
        base.FromSave(a);

        if (a is SaveQSpawnVIP)
        {
            SaveQSpawnVIP real = (SaveQSpawnVIP)a;

            if (!m_HACKForceUseQuestNameID || m_NameID < 0)
            {
                m_NameID = real.m_NameID;
            }

            m_VIPSex = IdentityManager.GetGender(m_NameID);
            m_AddToPingList = real.m_AddToPingList;

            // A null network object clears the tracked VIP before pings are refreshed.
            if (networkIdentityObj != null)
            {
                m_TargetUID = networkIdentityObj.GetComponent<UID>();

                SetVIPQuestElement();
                SetIdentity();

                AIEntity aie = m_TargetUID.GetComponent<AIEntity>();
                SetBribeAmount(aie);
                AddMods(aie);
            }
            else
            {
                m_TargetUID = null;
            }

            DoUpdatePings();
        }
        else
        {
            Debug.LogWarning("Trying to load SaveQSpawnVIP with invalid info: " + a);
        }
    }

    /// <summary>
    /// Opts out of reactivation on load; FromSave instead decides from the saved VIP ID whether to
    /// spawn.
    /// </summary>
    protected override bool ReactivateOnLoad()
    {
        return false;
    }

    private void Awake()
    {
        if (m_SpawnAtLocation == null)
        {
            // Climbs from the parent looking for a QSelectLocation and gives up on reaching a
            // QuestElement; that QuestElement is never itself checked for a location.
            Transform parent = transform.parent;
            while (m_SpawnAtLocation == null && parent != null)
            {
                if (parent.GetComponent<QuestElement>() != null)
                {
                    parent = null;
                }
                else
                {
                    m_SpawnAtLocation = parent.GetComponent<QSelectLocation>();
                    parent = parent.parent;
                }
            }
        }

        if (m_SpawnUnderControl)
        {
            // Only the provider is cached here; GetHijacker asks it for its current entity at
            // spawn time.
            m_HijackerRef = GetAIETriggerer();
        }

        if (m_SpawnAtLocation == null)
        {
            Debug.LogError("No location found in quest " + name + ". Trying to get random VIP location.", transform);
        }
        else if(!m_SpawnAtLocation.VIPFriendly)
        {
            Debug.LogError("Trying to spawn a VIP from a non VIP friendly location: " + name + ", loc id: " + m_SpawnAtLocation.m_ID, transform);
        }
    }

    /// <summary>
    /// Starts at m_HijackerRefTransform when it is set, otherwise at the parent. It climbs until an
    /// object exposes IQ_GetAIEntity or a QuestElement is reached; a QuestElement exposing the
    /// interface is still returned, because the check comes before the stop test.
    /// </summary>
    public IQ_GetAIEntity GetAIETriggerer()
    {
        Transform parent = transform.parent;
        if (m_HijackerRefTransform != null)
        {
            parent = m_HijackerRefTransform;
        }

        IQ_GetAIEntity _targetAI = null;

        while (parent != null && _targetAI == null)
        {
            _targetAI = parent.gameObject.GetInterface<IQ_GetAIEntity>();
            if (_targetAI != null || parent.GetComponent<QuestElement>() != null)
            {
                parent = null;
            }
            else
            {
                parent = parent.parent;
            }

        }

        return _targetAI;
    }

    protected override void PerformAction()
    {
        base.PerformAction();

        // This check only logs; spawning continues from the same location.
        if (!m_SpawnAtLocation.VIPFriendly)
        {
            Debug.LogError("Trying to spawn a VIP from a non VIP friendly location: " + name, transform);
        }

        Location l = m_SpawnAtLocation.GetLocation();

        // When no location resolves, nothing is spawned and the tracked VIP is left unchanged.
        if (l == null)
        {
            Debug.LogWarning("Quest: " + name + " failed to spawn VIP as no valid location was found.");
            return;
        }

        // SpawnVIP builds and configures the entity, and SetVIP then takes over tracking it.
        SetVIP( SpawnVIP( l ) );

        if (m_AddToPingList)
        {
            QuestElement qe = QuestElement.FindParentQuestElement(transform);
            qe.UpdatePings();
        }
    }

    private UID SpawnVIP(Location loc)
    {
        // Bodyguards are spawned before the VIP's own setup and pass its m_SquadID where the VIP
        // itself passes -1; mods come last and are further delayed by QVIPMods.
        AIEntity aie = SpawnManager.Get().SpawnVIP( m_VIPToSpawnID, loc, m_type, -1 );

        SpawnBodyGuards(loc, aie);
        SetBribeAmount(aie);
        SetSpawnBehaviour(aie);
        DoSpawnUnderControl(aie);
        AddMods(aie);

        return aie.m_UID;
    }

    private void SetSpawnBehaviour(AIEntity aie)
    {
        BasicInteractable facilityExit = GetFacilityExit();
        // With a facility exit, the VIP starts with x-ray alpha 0 and is queued to use the exit,
        // fleeing only when that interaction ends. Without an exit, it flees at once if asked.
        if (m_SpawnFromFacility && facilityExit != null)
        {
            aie.GetComponent<Wardrobe>().SetXrayAlpha(0);
            aie.m_QueueInteract = facilityExit;

            if (m_FleeOnSpawn)
                facilityExit.InteractionEndEvent += FleeOnInteractionEndEvent;
        }
        else if (m_FleeOnSpawn)
        {
            Flee(aie);
        }
    }

    private void SpawnBodyGuards(Location loc, AIEntity parent)
    {
        if (m_BodyGuardIDs != null && m_BodyGuardIDs.Length > 0)
        {
            // Each guard gets offset (back + right or left) * 3. Index 0 gets (3,0,-3) and every
            // later index (-3,0,-3), so the third and later guards share the left slot.
            for( int i = 0; i < m_BodyGuardIDs.Length; ++i )
            {
                AIEntity aie = SpawnManager.Get().SpawnVIP( m_BodyGuardIDs[i], loc, m_type, parent.m_SquadID );

                Vector3 offset = (Vector3.back + ( i == 0 ? Vector3.right : Vector3.left )) * 3f;
                FollowState fs = new FollowState( aie.transform, parent.transform, offset, false, false );

                aie.m_Stack.Push( fs, null );
            }
        }
    }

    private void SetBribeAmount(AIEntity aie)
    {
        if (aie != null)
        {
            VIP vip = aie.GetComponent<VIP>();
            // Only bribe-target VIPs that carry a VIP component receive the amount.
            if (m_type == VIPType.BribeTarget && vip != null)
            {
                vip.SetBribeAmount(m_BribeAmount);
            }
        }
    }

    private void DoSpawnUnderControl(AIEntity aie)
    {
        if (m_SpawnUnderControl)
        {
            //remove mission from patrol so they don't escape via SNAFU
            aie.m_PatrolAreaIDs = null;
            // The hijacker may be null when no provider was found in Awake.
            aie.Hijack( GetHijacker(), true );
        }
    }

    private AIEntity GetHijacker()
    {
        if (m_HijackerRef != null && m_SpawnUnderControl)
        {
            return m_HijackerRef.GetAIEntity();
        }

        return null;
    }

    private void AddMods(AIEntity aie)
    {
        if( aie != null )
        {
            // The modifiers come from a QVIPMods component on this same object, if one is present.
            QVIPMods mods = GetComponent<QVIPMods>();
            if( mods != null )
            {
                mods.AddMods( aie );
            }
        }
    }

    private void SetVIPQuestElement()
    {
        AIEntity aie = GetAIEntity();
        if (aie != null)
        {
            VIP vip = aie.GetComponent<VIP>();
            if (vip != null)
            {
                vip.VipQuestElement = QuestElement.FindParentQuestElement(transform);
            }
        }
    }

    private void SetIdentity()
    {
        // The original ID is kept so that a change can trigger retranslation of the descriptions.
        int tmpNameId = m_NameID;

        AIEntity aie = GetAIEntity();
        if ( aie != null )
        {
            Identity id = aie.m_UID.GetComponent<Identity>();
            // A designer or saved ID is forced onto the identity; otherwise the identity's
            // existing name is adopted.
            if (m_NameID >= 0)
            {
                id.SetIdentity( m_NameID );
            }

            m_NameID = id.GetNameID();
            m_VIPSex = IdentityManager.GetGender( m_NameID );
        }
        else
        {
            // With no VIP yet, a random sex (an even split on Random.value) and a matching random
            // name are chosen and stored, so the later spawn reuses them through SetVIP.
            if (m_NameID <= -1)
            {
                m_VIPSex = Random.value > 0.5f ? WardrobeManager.Sex.Male : WardrobeManager.Sex.Female;
                m_NameID = IdentityManager.GetRandomNameID( m_VIPSex );
            }
            else
            {
                m_VIPSex = IdentityManager.GetGender( m_NameID );
            }
        }

        // For example, when -1 is replaced by a generated ID, every description referencing this
        // spawner is retranslated.
        if (m_NameID != tmpNameId)
        {
            RetranslateDescriptionsReferencingThis();
        }
    }
    private void RetranslateDescriptionsReferencingThis()
    {
        List<QDescription> descs = QuestManager.Get().GetDescriptionsThatRefThis(this);
        for (int i = 0; i < descs.Count; ++i)
        {
            descs[i].Retranslate();
        }
    }

    private void Flee(AIEntity aie)
    {
        // The flee point is 10 units behind the facing direction; at the origin facing +Z, it is
        // (0,0,-10).
        Vector3 endpos = aie.transform.position - aie.transform.forward * 10f;
        aie.Flee( endpos, 10f, 100f, 30f );
    }

    /// <summary>
    /// Fires for any entity finishing the exit interaction. Only the tracked VIP triggers a flee,
    /// after which the handler unsubscribes so it runs once.
    /// </summary>
    private void FleeOnInteractionEndEvent(BasicInteractable bi, AIEntity aie)
    {
        if (aie == GetAIEntity())
        {
            Flee(aie);
            bi.InteractionEndEvent -= FleeOnInteractionEndEvent;
        }
    }

    private BasicInteractable GetFacilityExit()
    {
        Facility f = m_SpawnAtLocation.GetFacility();
        if (f != null )
        {
            return f.m_ExitFacilityInteraction;
        }

        return null;
    }

    /// <summary>
    /// Moves the Killed and Despawn callbacks from the previous entity to the new one, so only the
    /// current VIP can clear this spawner.
    /// </summary>
    private void SetVIP(UID uid)
    {
        AIEntity aie = null;

        if (m_TargetUID != null)
        {
            aie = m_TargetUID.GetComponent<AIEntity>();
            if (aie != null)
            {
                aie.UnRegisterEventCallback( AIEventNotification.Killed, EventCallback );
                aie.UnRegisterEventCallback( AIEventNotification.Despawn, EventCallback );
            }
        }

        m_TargetUID = uid;
        aie = uid.GetComponent<AIEntity>();
        if (aie != null)
        {
            aie.RegisterEventCallback( AIEventNotification.Killed, EventCallback );
            aie.RegisterEventCallback( AIEventNotification.Despawn, EventCallback );
        }

        Wardrobe wr = uid.GetComponent<Wardrobe>();
        // The body is rebuilt only when a specific sex was already chosen, for example by
        // SetIdentity before the spawn or by loading, and it differs from the spawned wardrobe.
        // Afterwards the wardrobe's sex is adopted.
        if( m_VIPSex != WardrobeManager.Sex.Both && m_VIPSex != wr.m_Sex )
        {
            aie.Log( "rebuild rig", 0 );
            wr.ReconstructBody( m_VIPSex );
        }

        m_VIPSex = wr.m_Sex;

        SetIdentity();

        if (m_AlreadyScanned && SrNetworkManager.RemoteClient == false)
            uid.GetComponent<AIEntity>().HasBeenScanned = true;

        // Update ping for multiplayer
        if (Manager.GetNetworkManager().IsMultiplayerActive() && Manager.GetNetworkManager().IsMultiplayerServer())
            Manager.GetQuestManager().UpdateNetworkedQuestBit(this, true);

        SetVIPQuestElement();
    }

    private void EventCallback(AIEntity _target, AIEventNotification _event)
    {
        // Destructor runs first, while m_TargetUID still points at the VIP, so control and the
        // ping are released before tracking is cleared.
        Destructor();

        _target.UnRegisterEventCallback( AIEventNotification.Killed, EventCallback );
        _target.UnRegisterEventCallback( AIEventNotification.Despawn, EventCallback );
        _target.Unhijack();

        m_TargetUID = null;
    }

	/* Interface Functions */
	public UID GetVIP()
	{
		return m_TargetUID;
	}

    public AIEntity GetAIEntity()
    {
        if (m_TargetUID != null)
        {
            return m_TargetUID.GetComponent<AIEntity>();
        }

        return null;
    }

    /* Interface Functions for QRemovePings.IQ_GetPing */
    public Transform GetPing()
    {
        // Returns null when pings are off, no VIP is tracked or this object is inactive; in each
        // of these cases the VIP contributes no ping.
        if (m_AddToPingList == true && m_TargetUID != null && gameObject.activeInHierarchy )
        {
            return m_TargetUID.transform;
        }

        return null;
    }

    public void AddPings()
    {
        m_AddToPingList = true;
        UpdateNetworkedQuestBit();
    }

    public void RemovePings()
    {
        m_AddToPingList = false;
        UpdateNetworkedQuestBit();
    }
	/* Interface Functions end*/

    public void Destructor()
    {
        // Releases control only for VIPs spawned under control and removes the map ping only if
        // pings were on; the VIP object itself is not destroyed here.
        if (m_TargetUID != null)
        {
            if (m_SpawnUnderControl && m_TargetUID != null)
            {
                m_TargetUID.GetComponent<AIEntity>().Unhijack();
            }

            if (m_AddToPingList)
            {
                MapPing.Get().RemovePing(m_TargetUID.transform);
            }
        }
    }

    /*  Filtered descriptions are set dynamically when they are read
     *  as we need to guarantee that the VIP Sheet has been loaded.
     */ 
    public string FilterDescription(string str)
    {
        // Ensures a name ID exists, generating one if no VIP has spawned yet. Text is then
        // filtered by the VIP's Identity component or, without a VIP, by the stored name ID.
        SetIdentity();

        if (m_TargetUID != null)
        {
            Identity id = m_TargetUID.GetComponent<Identity>();
            if (id != null)
                str = id.FilterText(str, true);
        }
        else
        {
            str = Identity.FilterText(str, m_NameID, true);
        }

        return str;
    }
}
