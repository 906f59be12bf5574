/*
 * Manages the weapons one networked character carries. It adds and removes weapons, keeps a
 * one-hand weapon at slot 0, draws and holsters weapons through animator layers, and runs each
 * weapon's per-frame update from LateUpdate. m_WeaponList and m_WeaponAbilities are parallel
 * lists, so index i in both describes the same weapon. m_CurrentWeapon is the drawn slot, or -1
 * when none is drawn. The weapon to draw next is replicated as a WeaponType SyncVar, with
 * hand-written serialization at the bottom. Switching takes two steps: GetWeaponOut first holsters
 * the current weapon and queues the target, then TriggerShowHideEvent(false) draws the queued
 * weapon once the hide has played.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// THIS IS THE COMPONENT THAT GOES ON A PLAYER THAT HANDLED WEAPONS
/// NOTE:
/// DONT CALL Weapon.Update AS THIS IS WHAT CALLS IT
/// </summary>
public class Weapons : NetworkBehaviour, IAmmoReciever, IEffectCanHazSome, IRespawnable, ILoadSave
{
    /// <summary>
    /// Right-hand attachment node. OnWardrobeLoaded clears it, and GetWeaponNodeRight then refills
    /// it from the Wardrobe.
    /// </summary>
    public Transform m_WeaponNodeRight;
    public Transform m_WeaponNodeLeft;
    /// <summary>
    /// The AIEntity that owns these weapons. Awake takes it from this object or, failing that, from
    /// the nearest ancestor that has one.
    /// </summary>
    AIEntity m_Owner;
    Animator m_Animator;
    Modifiers m_Modifiers;
    /// <summary>
    /// Ordered weapon slots. AddWeapon inserts a one-hand weapon at index 0 and appends every other
    /// class, so position carries meaning for GetRightWeapon, GetLeftWeapon, GetBestWeapon and
    /// HasPistolOut.
    /// </summary>
    private List<Weapon> m_WeaponList = new List<Weapon>();
    /// <summary>
    /// Entry i holds the abilities granted by weapon i. ShowWeapon and HideCurrentWeapon index both
    /// lists with the same slot, so every insert or removal must change both lists at the same
    /// position.
    /// </summary>
    private List<List<Ability>> m_WeaponAbilities = new List<List<Ability>>();
    /// <summary>
    /// Slot of the drawn weapon, or -1 when none is drawn. Code inside the class changes it through
    /// the CurrentWeapon setter so that listeners are notified.
    /// </summary>
    public int m_CurrentWeapon = -1;
    public bool m_CreatedWeapons = false;
    public bool m_NoPistolRequired = false;
    public bool m_CanDiscardWeapons = true;
    public bool m_CanDiscardPistol = true;
    public bool m_ScaleDownHeavyWeapons = true;
    public bool m_SaveWeaponState = true;
    public bool m_CanToggleToPistol = true;
    public bool m_CanPutWeaponAway = true;
    /// <summary>
    /// Ammo regenerated per second, read from modifiers each frame in WeaponUpdate. GetFXIDsMask
    /// also reads it.
    /// </summary>
    private float m_CurrentAmmoRegen;

    public class SaveWeapons : SaveComponentBase
    {
        public int m_CurrentWeapon;

        public SaveWeapons()
        {
        }

        public SaveWeapons( Weapons w )
        {
            // When saving weapon state is turned off, -1 is stored, the same value m_CurrentWeapon
            // uses for "no weapon drawn".
            m_CurrentWeapon = w.SaveWeaponState ? w.m_CurrentWeapon : -1;
        }
    }

    public void FromSave( SaveComponentBase _parent )
    {
        SaveWeapons _sw = _parent as SaveWeapons;
        // Restoring goes through the owner's SetWeapon rather than this component's own SetWeapon.
        m_Owner.SetWeapon( _sw.m_CurrentWeapon );
    }

    public SaveComponentBase CreateSave()
    {
        return new SaveWeapons( this );
    }

    private Color m_XrayColor = Color.white;

    public Color XrayColor
    {
        get { return m_XrayColor; }
        set
        {
            m_XrayColor = value;
            // Only weapons whose physical object is inactive are recoloured here. Active ones are
            // left as they are.
            foreach (Weapon weapon in m_WeaponList)
            {
                if (weapon.m_Physical && !weapon.m_Physical.gameObject.activeSelf)
                {
                    Xray.SetAllXrayColor( weapon.m_Physical.gameObject, m_XrayColor, true );
                }
            }
        }
    }

    /// <summary>
    /// A single-delegate callback that NotifyWeaponChanged fires. Assigning a new value replaces
    /// any earlier handler, unlike the two events below.
    /// </summary>
    public Action WeaponChanged
    {
        get { return m_WeaponChanged; }
        set { m_WeaponChanged = value; }
    }

    protected Action m_WeaponChanged;

    public delegate void WeaponChangeEvent();

    /// <summary>
    /// SetCurrentWeapon raises this after a slot becomes current, and raises OnWeaponAway after the
    /// index becomes -1.
    /// </summary>
    public event WeaponChangeEvent OnWeaponOut;

    public event WeaponChangeEvent OnWeaponAway;

    public bool SaveWeaponState
    {
        get { return m_SaveWeaponState; }
        set { m_SaveWeaponState = value; }
    }

    /// <summary>
    /// The server's value is replicated to clients and the hook runs there. Storing a type rather
    /// than a slot keeps the target pointing at the same weapon when list positions shift.
    /// </summary>
    [SyncVar( hook = "OnWeaponTypeToToggleToChanged" )]
    protected WeaponType m_WeaponTypeToToggleTo = WeaponType.Max;
    /// <summary>
    /// Slot waiting to be drawn while the previous weapon's hide plays. TriggerShowHideEvent(false)
    /// consumes it, and ActiveWeaponIdx reports it while nothing is out.
    /// </summary>
    private int m_QueueGetWeaponOut = -1;
    /// <summary>
    /// Cursor into the WeaponType values for NextWeaponCheat. It is kept within 0 to Max-1.
    /// </summary>
    private int m_CheatWeapon = 0;

    public void Init()
    {
        m_CreatedWeapons = false;
    }

    /// <summary>
    /// True only when an AgentAI is present and its wardrobe reports the backer outfit. The result
    /// is passed to each new Weapon.
    /// </summary>
    bool Backer()
    {
        if (GetComponent<AgentAI>() != null)
        {
            return GetComponent<AgentAI>().m_Wardrobe.IsBackerOutfit();
        }

        return false;
    }

    /// <summary>
    /// Class used to look up per-class weapon abilities. Entities without an AgentAI count as
    /// Soldier.
    /// </summary>
    AgentAI.AgentClass m_Class
    {
        get
        {
            if (GetComponent<AgentAI>() == null)
            {
                return AgentAI.AgentClass.Soldier;
            }
            return GetComponent<AgentAI>().GetClass();
        }
    }

    /// <summary>
    /// Setter only. It notifies only on a real change, so assigning the same index twice fires
    /// NotifyWeaponChanged once.
    /// </summary>
    public int CurrentWeapon
    {
        set
        {
            if (m_CurrentWeapon != value)
            {
                m_CurrentWeapon = value;
                NotifyWeaponChanged();
            }
        }
    }

    /// <summary>
    /// Use WeaponTypeToToggleTo locally, and WeaponToToggleTo proper for index that represents the weapon type on server 
    /// </summary>
    protected WeaponType WeaponTypeToToggleTo
    {
        get { return m_WeaponTypeToToggleTo; }
        set
        {
            if (m_WeaponTypeToToggleTo != value)
            {
                // Writes through the Networkm_ property so the dirty bit is set and, on a host,
                // the hook runs.
                Networkm_WeaponTypeToToggleTo = value;
            }
        }
    }

    /// <summary>
    /// Index view of the toggle target. The getter resolves the stored type to its current slot,
    /// giving -1 when that type is not held. The setter converts a slot to a type and does nothing
    /// on a remote client, so only a server or host changes the target.
    /// </summary>
    protected int WeaponToToggleTo
    {
        get { return GetWeaponIndex( WeaponTypeToToggleTo ); }
        set
        {
            if (SrNetworkManager.RemoteClient == false)
            {
                // GetWeaponType returns WeaponType.Max for any out-of-range index, so assigning -1
                // clears the target.
                WeaponTypeToToggleTo = GetWeaponType( value );
            }
        }
    }

    void Awake()
    {
        m_Owner = GetComponent<AIEntity>();

        // We might be a limb, so we look to our parents for the owner.
        if (m_Owner == null)
        {
            var curr = this.transform;
            // Walks up the parent chain because this component may sit on a limb rather than on
            // the entity root.
            while (m_Owner == null && curr != null)
            {
                m_Owner = curr.GetComponent<AIEntity>();
                curr = curr.parent;
            }

            if (m_Owner == null)
            {
                Debug.LogError( "Weapons can not be added to non AIEntity entities: " + name );
            }
        }

        // Every time the owner moves, OnEntityMoved checks whether to reload.
        m_Owner.RegisterEventCallback( AIEventNotification.Moved,
                                       OnEntityMoved );

        m_Animator = GetComponent<Animator>();

        m_Modifiers = GetComponent<Modifiers>();

        var wardrobe = m_Owner.GetComponent<Wardrobe>();

        if (wardrobe != null)
        {
            // Weapon nodes come from the outfit, so they are refreshed each time the wardrobe
            // finishes loading.
            wardrobe.OnWardrobeLoaded += OnWardrobeLoaded;
        }
    }

    protected void OnEntityMoved( AIEntity _target,
                                  AIEventNotification _event )
    {
        var weapon = GetWeapon();
        if (weapon != null)
        {
            // Reloads when the value is below 0.8. For example, 0.7 triggers a reload and 0.8 does
            // not. Nothing happens when no weapon is drawn.
            if (weapon.Get_bullets_percent() < .8f)
            {
                m_Owner.Reload();
            }
        }
    }

    public void NotifyWeaponChanged()
    {
        if (WeaponChanged != null)
        {
            WeaponChanged();
        }
    }

    public void Respawned( bool _fromNetwork )
    {
    }

    private void OnWardrobeLoaded()
    {
        //Only have these set in those one of instances
        m_WeaponNodeLeft = null;
        // Clearing both nodes makes the two getters fetch fresh nodes from the reloaded wardrobe,
        // before every weapon is re-attached to the owner.
        m_WeaponNodeRight = null;

        GetWeaponNodeLeft();
        GetWeaponNodeRight();

        for (int pos = 0; pos < m_WeaponList.Count; ++pos)
        {
            m_WeaponList[pos].Attach( m_Owner.transform );
        }

        m_Owner.SetDefaultStateOfWeapon();
    }

    public Transform GetWeaponNodeRight()
    {
        // Lazily cached. It stays null when no node is assigned and the owner has no Wardrobe.
        if (m_WeaponNodeRight == null)
        {
            var wardrobe = m_Owner.GetComponent<Wardrobe>();
            if (wardrobe != null)
            {
                m_WeaponNodeRight = wardrobe.GetWeaponNodeRight();
            }
        }
        return m_WeaponNodeRight;
    }

    protected Transform GetWeaponNodeLeft()
    {
        if (m_WeaponNodeLeft == null)
        {
            var wardrobe = m_Owner.GetComponent<Wardrobe>();
            if (wardrobe != null)
            {
                m_WeaponNodeLeft = wardrobe.GetWeaponNodeLeft();
            }
        }
        return m_WeaponNodeLeft;
    }

    void LateUpdate()
    {
        // Runs after all Update calls each frame, so ammo regen and each weapon's own Update
        // happen once per frame here.
        WeaponUpdate();
    }

    public void DestroyAllWeapons()
    {
        // Holsters first so the index is -1 before any slot disappears. Removing index 0
        // repeatedly then empties both parallel lists together.
        SetCurrentWeapon( -1 );
        while (m_WeaponList.Count > 0)
        {
            RemoveWeapon( 0 );
        }
    }

    /// <summary>
    /// Steps through WeaponType values in the direction _dir and swaps every held weapon for the
    /// item matching that type. If no item matches, the current weapon stays holstered and the list
    /// is unchanged.
    /// </summary>
    public void NextWeaponCheat( int _dir )
    {
        PutWeaponAway();
        m_CheatWeapon += _dir;

        // For example, sitting at 0 with _dir -1 stays at 0, and stepping past the last type stays
        // on the last type.
        m_CheatWeapon = Mathf.Clamp( m_CheatWeapon, 0, (int)WeaponType.Max - 1 );

        var itemID = Manager.GetItemManager().GetItemIDFromWeaponType( (WeaponType)m_CheatWeapon );
        if (itemID != -1)
        {
            var items = GetComponent<Items>();
            items.RemoveWeapons( true );
            items.Add( itemID, -1, true, -1 );

            Debug.Log( " Cheat use weapon: " + m_WeaponList[0].m_Physical.name, m_WeaponList[0].m_Physical );
            // Items.Add is expected to have created the weapon through this component, so it is
            // drawn with hide-current set.
            GetWeaponOut( _hideCurrent: true );
        }
    }

    public void AddWeapon( WeaponType wType,
                           int _attachmentPoint = -1 )
    {
        // Duplicates are rejected before a Weapon is constructed, so no physical object is made
        // for them.
        if (HasWeaponType( wType ))
        {
            Debug.LogError( "TODO: Trying to add a weapon that is already held. Maybe give the weapon straight to research or turn it into ammo?" );
            return;
        }

        var weapon = new Weapon( wType,
                                 transform,
                                 _attachmentPoint,
                                 m_ScaleDownHeavyWeapons,
                                 XrayColor, Backer() );
        AddWeapon( weapon );
    }

    protected void AddWeapon( Weapon weapon )
    {
        int slotToInsertAt = -1;
        bool removeOldWeaponFromSlot = false;

        if (HasWeaponType( weapon.GetWeaponType() ))
        {
            Debug.LogWarning( "TODO: Trying to add a weapon that is already held. Maybe give the weapon straight to research or turn it into ammo?" );
            return;
        }

        // One-hand weapons always take slot 0. If slot 0 already holds a one-hand weapon, that
        // weapon is removed first, so at most one one-hand weapon is held.
        if (weapon.GetClass() == WeaponClass.OneHand)
        {
            slotToInsertAt = 0; // 0 is always the pistol

            if (m_WeaponList.Count > 0 && m_WeaponList[0].GetClass() == WeaponClass.OneHand)
            {
                removeOldWeaponFromSlot = true;
            }
        }

        if (slotToInsertAt >= 0)
        {
            if (removeOldWeaponFromSlot)
            {
                RemoveWeapon( slotToInsertAt );
            }

            // Captured before the insert. After it, toggleIndex+1 names the same weapon
            // toggleIndex named before.
            int toggleIndex = WeaponToToggleTo;
            m_WeaponList.Insert( slotToInsertAt, weapon );

            //Adjust current weapon index, as the list has shuffled
            if (m_CurrentWeapon >= slotToInsertAt)
            {
                // For example, if the rifle at slot 0 is drawn and a pistol is inserted at 0, the
                // index becomes 1 and still points at the rifle.
                CurrentWeapon = (m_CurrentWeapon + 1);
            }

            //Adjust weapon to toggle to index, as the list has shuffled
            if (toggleIndex >= slotToInsertAt)
            {
                WeaponToToggleTo = (toggleIndex + 1);
            }
        }
        else
        {
            // Every weapon class other than OneHand is appended, and its new slot is the last one.
            m_WeaponList.Add( weapon );
            slotToInsertAt = m_WeaponList.Count - 1;
        }

        //Set to toggle to index to first weapon added by default
        if (GetCurrentWeaponType() == WeaponType.Max || GetWeaponToToggleTo() == null)
        {
            // When nothing is drawn or the target is invalid, the newly added slot becomes the
            // target. That makes the first weapon added the default draw.
            WeaponToToggleTo = slotToInsertAt;
        }

        // RemoveWeapon unsubscribes this handler when the slot is removed.
        weapon.OnRunOutOfAmmo += OnRunOutOfAmmo;

        weapon.Attach( m_Owner.transform );
        // A new weapon starts hidden. Only SetCurrentWeapon or ShowAllWeapons shows it.
        weapon.Hide( false );

        AddWeaponModifiers( weapon );
        // Must run after the weapon is in m_WeaponList, because AddWeaponAbilities finds the
        // insert position from the weapon's index there.
        AddWeaponAbilities( weapon );
        NotifyWeaponChanged();
    }

    private void OnRunOutOfAmmo()
    {
        if (m_Owner != null)
        {
            m_Owner.OnOutOfAmmo();
        }
    }

    protected bool HasWeaponType( WeaponType wType )
    {
        // Linear search by type. AddWeapon's duplicate check keeps at most one weapon of each
        // type.
        foreach (Weapon w in m_WeaponList)
        {
            if (w.GetWeaponType() == wType)
            {
                return true;
            }
        }

        return false;
    }

    public void RemoveWeapon( WeaponType _weaponType )
    {
        // Removes the first match only. It is a no-op when the type is not held.
        for (int i = 0; i < m_WeaponList.Count; ++i)
        {
            if (m_WeaponList[i].GetWeaponType() == _weaponType)
            {
                RemoveWeapon( i );
                break;
            }
        }
    }

    protected void RemoveWeapon( int slotIndex )
    {
        VelleZo.Log(" RemoveWeapon " + m_Owner.name );

        // Out-of-range slots are ignored, so nothing changes and no notification is sent.
        if (slotIndex >= 0 && slotIndex < m_WeaponList.Count)
        {
            // Drawn slot removed: the weapon is holstered first. Removal below the drawn slot: the
            // index moves down, for example current 2 with slot 1 removed becomes 1.
            if (m_CurrentWeapon == slotIndex)
            {
                PutWeaponAway();
            }
            else if (m_CurrentWeapon > slotIndex)
            {
                CurrentWeapon = (m_CurrentWeapon - 1);
            }

            //Makes sure the weapon to toggle is kept after removed other weapon, when moved down by one on list 
            int toggleIndex = WeaponToToggleTo;

            // Abilities are removed while the weapon is still in the list. The physical object is
            // destroyed and the handler detached before both parallel lists drop the slot at the
            // same index.
            RemoveWeaponAbilities( m_WeaponList[slotIndex] );
            m_WeaponList[slotIndex].DestroyPhysical();
            m_WeaponList[slotIndex].OnRunOutOfAmmo -= OnRunOutOfAmmo;
            m_WeaponList.RemoveAt( slotIndex );
            m_WeaponAbilities.RemoveAt( slotIndex );

            // For example, with [Pistol, Rifle, Shotgun] and target Shotgun (2), removing slot 0
            // sets index 1, which is the Shotgun after removal. If the target itself is removed,
            // the slot below it becomes the target. From slot 0 that gives -1, which
            // ValidateToggleWeapon then replaces.
            if (toggleIndex >= slotIndex)
            {
                WeaponToToggleTo = (toggleIndex - 1);
            }

            ValidateToggleWeapon();
        }
    }

    private void ValidateToggleWeapon()
    {
        // An invalid target falls back to the last slot. On an empty list that is -1 again, which
        // clears the target.
        if (WeaponToToggleTo == -1 || WeaponToToggleTo >= m_WeaponList.Count)
        {
            //Validate weapon to toggle to is the last weapon in list
            WeaponToToggleTo = m_WeaponList.Count - 1;
        }
    }

    private void AddWeaponAbilities( Weapon w )
    {
        //Add an array for this weapon to the list of weapon abilities
        var weaponAbilitiesArray = new List<Ability>();

        // Inserts at the weapon's own index in m_WeaponList, clamped into the valid insert range.
        // An IndexOf result of -1 clamps to 0.
        m_WeaponAbilities.Insert( Mathf.Clamp( m_WeaponList.IndexOf( w ), 0, m_WeaponAbilities.Count ), weaponAbilitiesArray );

        //Sanity check
        if (m_WeaponAbilities.Count != m_WeaponList.Count)
        {
            Debug.LogError( " weapon ability count does not match weapon array " + m_WeaponAbilities.Count + "!=" + m_WeaponList.Count );
        }

        var weaponManager = Manager.GetWeaponManager();
        var abilities = GetComponent<Abilities>();

        if (abilities != null)
        {
            // Ability IDs depend on both the weapon type and the owner's AgentClass.
            var abIds = weaponManager.GetAbilityIDs( w.GetWeaponType(), (int)m_Class );
            foreach (var abID in abIds)
            {
                var ab = abilities.AddAbility( abID, null );
                weaponAbilitiesArray.Add( ab ); //Add to weapon ability list for this weapon
                // Each new ability's enabled state is refreshed straight away, so it matches
                // whether the weapon is out.
                ab.UpdateEnabled();
            }
        }
    }

    private void RemoveWeaponAbilities( Weapon w )
    {
        var abilities = GetComponent<Abilities>();

        if (abilities != null)
        {
            var weaponManager = Manager.GetWeaponManager();
            // IDs are recomputed from the weapon manager using the current class. The caller
            // removes the matching m_WeaponAbilities entry.
            var abIds = weaponManager.GetAbilityIDs( w.GetWeaponType(), (int)m_Class );

            foreach (var abID in abIds)
            {
                abilities.RemoveAbility( abID );
            }
        }
    }

    private void AddWeaponModifiers( Weapon w )
    {
        var weaponManager = Manager.GetWeaponManager();
        // Each modifier for this weapon type is added with a second argument of 0. Nothing happens
        // when the manager returns null or the owner has no Modifiers.
        var mods = weaponManager.GetModifiers( w.GetWeaponType() );
        if (mods != null)
        {
            var modifiers = GetComponent<Modifiers>();
            if (modifiers != null)
            {
                for (int i = 0; i < mods.Length; ++i)
                {
                    modifiers.AddModifier( mods[i],0 );
                }
            }
        }
    }

    private void ShowWeapon( int _index,
                             bool _mightNeedIk = true,
                             bool _immediate = false )
    {
        Weapon w = m_WeaponList[_index];

        // Shows the weapon, then refreshes the abilities of that same slot so abilities tied to a
        // drawn weapon can turn on.
        w.Show( _mightNeedIk,
                _immediate );

        //Also show abilities
        foreach (var ab in m_WeaponAbilities[_index])
        {
            ab.UpdateEnabled();
        }
    }

    public void ShowAllWeapons( bool _mightNeedIk = true,
                                bool _immediate = false )
    {
        // Shows every weapon but leaves m_CurrentWeapon and the ability states unchanged.
        foreach (var w in m_WeaponList)
        {
            w.Show( _mightNeedIk, _immediate );
        }
    }

    protected void HideCurrentWeapon( int _index,
                                      bool _immediate )
    {
        var weapon = m_WeaponList[_index];
        // Firing stops before hiding, so a hidden weapon is not left shooting.
        weapon.StopShooting();
        weapon.Hide( _immediate );

        foreach (var ab in m_WeaponAbilities[_index])
        {
            ab.UpdateEnabled();
        }
    }

    public void GetAllWeaponsOut()
    {
        if (DebugOptions.ms_DebugEnabled && m_Owner != null)
        {
            m_Owner.Log( "" + m_Owner.name + " GetAllWeaponsOut  curr " + m_CurrentWeapon );
        }

        // Draws each slot in turn without hiding the previous one. m_CurrentWeapon ends at the
        // last slot.
        for (int i = 0; i < m_WeaponList.Count; ++i)
        {
            WeaponToToggleTo = i;
            GetWeaponOut( _hideCurrent: false );
        }
    }

    public int GetSpecificWeaponOut( int id )
    {
        if (DebugOptions.ms_DebugEnabled && m_Owner != null)
        {
            m_Owner.Log( "" + m_Owner.name + " GetSpecificWeaponOut " + id + " curr " + m_CurrentWeapon );
        }

        // Returns id when it is already drawn, otherwise the previous slot. With a weapon out,
        // this only holsters and queues id.
        if (m_CurrentWeapon == id)
        {
            return id;
        }

        var previousId = m_CurrentWeapon;
        WeaponToToggleTo = id;
        GetWeaponOut( _hideCurrent: true );

        return previousId;
    }

    public int GetWeaponOut( bool _hideCurrent = true )
    {
        if (DebugOptions.ms_DebugEnabled && m_Owner != null)
        {
            m_Owner.Log( "" + m_Owner.name + " GetWeaponOut " + WeaponToToggleTo + " curr " + m_CurrentWeapon + Utils.GetStackTrace( 4 ) );
        }

        // Nothing happens unless the target is a valid slot different from the drawn one. In that
        // case the current index is returned unchanged.
        if (CanGetWeaponOut())
        {
            m_Owner.m_WeaponOutTime = UnityEngine.Time.timeSinceLevelLoad;

            // With a weapon out and _hideCurrent set, this call only holsters the weapon and
            // queues the target. TriggerShowHideEvent(false) calls back later, when
            // m_CurrentWeapon is -1, to finish the draw.
            if (m_CurrentWeapon != -1 && _hideCurrent)
            {
                // This get weapon out will be called again from the weapon away event of the hidden weapon
                PutWeaponAway();
                m_QueueGetWeaponOut = WeaponToToggleTo;
                return m_QueueGetWeaponOut;
            }

            if (WeaponToToggleTo >= m_WeaponList.Count)
            {
                Debug.LogError( "" + m_Owner.name + " how did our weapon index go off the end of the array " + WeaponToToggleTo + " / " + m_WeaponList.Count );

                SetCurrentWeapon( m_WeaponList.Count - 1, true );
            }
            else
            {
                SetCurrentWeapon( WeaponToToggleTo, _hideCurrent );
            }

            if (m_CurrentWeapon == -1)
            {
                return -1;
            }

            var weaponClass = m_WeaponList[m_CurrentWeapon].GetClass();

            // Giant mechs and turrets skip the animation parameters. Their animator layers are
            // still set below when an Animator exists.
            if (m_Owner.m_IAmAGiantMech == false && ( m_Owner is TurretAI )==false )
            {
                m_Owner.SetAnimValueInt( AIEntity.m_APweaponState, (int)weaponClass, false );
                m_Owner.SetAnimTrigger( AIEntity.m_APweaponStateChanged, false );
            }

            // The message's integer argument is the new slot. The message is freed right after the
            // owner handles it.
            Message m = Message.CreateMessageString( EventMessageType.WEAPON_CHANGED,
                                                     transform,
                                                     string.Empty,
                                                     null,
                                                     m_CurrentWeapon,
                                                     1.0f );
            m_Owner.HandleMessage( m );
            m.free();

            if (m_Animator != null)
            {
                AnimateWeaponOut( m_Animator, weaponClass );
            }
        }
        else
        {
            if (m_CurrentWeapon < 0)
            {
                Debug.LogError( " cant get weapon out " + m_Owner );
            }
        }

        return m_CurrentWeapon;
    }

    public bool CanGetWeaponOut()
    {
        // True only for a valid target slot that is not already drawn, so requesting the drawn
        // weapon again is a no-op.
        return (m_CurrentWeapon != WeaponToToggleTo && WeaponToToggleTo >= 0 && WeaponToToggleTo < m_WeaponList.Count);
    }

    public void PutWeaponAway( bool _immediate = false )
    {
        // When put-away is disabled, this returns before anything changes, and so do callers such
        // as GetWeaponOut's switch path and RemoveWeapon's holster step.
        if (m_CanPutWeaponAway == false)
        {
            return;
        }

        if (DebugOptions.ms_DebugEnabled && m_Owner != null)
        {
            m_Owner.Log( "" + m_Owner.name + " PutWeaponAway " + m_CurrentWeapon );
        }


        if (m_CurrentWeapon != -1)
        {
            // The class is read before the index is cleared, because afterwards there is no
            // current weapon to read it from.
            var weaponClass = m_WeaponList[m_CurrentWeapon].GetClass();

            SetCurrentWeapon( -1, _immediate: _immediate );

            if (m_Animator != null)
            {
                for (var i = 0; i < m_Animator.layerCount; i++)
                {
                    // The layer is matched by a name equal to the WeaponClass enum name. Only the
                    // first match is changed.
                    if (m_Animator.GetLayerName( i ) == weaponClass.ToString())
                    {
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            var owner = m_Animator.GetComponent<AIEntity>();
                            if (owner != null)
                            {
                                owner.Log( "" + m_Animator.name + " PutWeaponAway set weapon layer " + i + " to 0 " + weaponClass );
                            }
                        }

                        // For ValrafenAI, layers past index 1 skip the state parameters, but the
                        // layer weight below is still set to 0.
                        if (!(m_Owner is ValrafenAI && i > 1))
                        {
                            m_Owner.SetAnimValueInt( AIEntity.m_APlastWeaponState, (int)weaponClass, false );
                            m_Owner.SetAnimValueInt( AIEntity.m_APweaponState, 0, false );
                            m_Owner.SetAnimTrigger( AIEntity.m_APweaponStateChanged, false );
                        }

                        m_Animator.SetLayerWeight( i, 0.0f );
                        break;
                    }
                }
            }
        }
    }

    //Static for AI that do not have a weapons component
    public static void AnimateWeaponOut( Animator animator,
                                         WeaponClass weaponClass,
                                         bool setAnimatorStates = false )
    {
        // Every layer named after any WeaponClass is set: weight 1 for the requested class and 0
        // for all others. Layers with other names are untouched. setAnimatorStates writes the
        // parameters straight to the Animator instead of through an owner.
        if (DebugOptions.ms_DebugEnabled)
        {
            var owner = animator.GetComponent<AIEntity>();
            if (owner != null)
            {
                owner.Log( "" + animator.name + " AnimateWeaponOut " + weaponClass );
            }
        }

        if (setAnimatorStates)
        {
            animator.SetInteger( AIEntity.m_APweaponState, (int)weaponClass );
            animator.SetTrigger( AIEntity.m_APweaponStateChanged );
        }

        var layerSet = false;
        foreach (WeaponClass cl in Enum.GetValues( typeof( WeaponClass ) ))
        {
            for (int i = 0; i < animator.layerCount; i++)
            {
                if (animator.GetLayerName( i ) == cl.ToString())
                {
                    if (cl == weaponClass)
                    {
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            var owner = animator.GetComponent<AIEntity>();
                            if (owner != null)
                            {
                                owner.Log( "" + animator.name + " set weapon layer 1 " + weaponClass + " animator.GetLayerName(i) " + animator.GetLayerName( i ) + " i " + i );
                            }
                        }

                        layerSet = true;
                        animator.SetLayerWeight( i, 1.0f );
                    }
                    else
                    {
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            var owner = animator.GetComponent<AIEntity>();
                            if (owner != null)
                            {
                                owner.Log( "" + animator.name + " set weapon layer 0 " + weaponClass + " animator.GetLayerName(i) " + animator.GetLayerName( i ) + " i " + i );
                            }
                        }

                        animator.SetLayerWeight( i, 0.0f );
                    }
                }
            }
        }

        // A missing layer is reported only when the owner is human.
        if (!layerSet)
        {
            var owner = animator.GetComponent<AIEntity>();
            if (owner != null && owner.IsHuman())
            {
                Debug.LogError( "" + animator.name + " failed to set weapon layer " + weaponClass );
                owner.Log( "" + animator.name + " failed to set weapon layer " + weaponClass );
            }
        }
    }

    //Static for AI that do not have a weapons component
    public static void AnimateWeaponAway( WeaponClass weaponClass,
                                          Animator animator,
                                          bool setAnimatorStates = false )
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            var owner = animator.GetComponent<AIEntity>();
            if (owner != null)
            {
                owner.Log( "" + animator.name + " AnimateWeaponAway   class " + weaponClass );
            }
        }

        if (setAnimatorStates)
        {
            // Sets the same parameters that PutWeaponAway sets through the owner.
            animator.SetInteger( AIEntity.m_APlastWeaponState, (int)weaponClass );
            animator.SetInteger( AIEntity.m_APweaponState, 0 );
            animator.SetTrigger( AIEntity.m_APweaponStateChanged );
        }
        // Only the first layer named after the class is zeroed. Other weapon layers keep their
        // weight.
        for (int i = 0; i < animator.layerCount; i++)
        {
            if (animator.GetLayerName( i ) == weaponClass.ToString())
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    var owner = animator.GetComponent<AIEntity>();
                    if (owner != null)
                    {
                        owner.Log( "" + animator.name + " set weapon layer " + i + " to 0 " + weaponClass );
                    }
                }

                animator.SetLayerWeight( i, 0.0f );
                break;
            }
        }
    }

    public bool TogglePrimaryWeapon()
    {
        // Returns true only when it starts a draw. In every other case with weapons held, it
        // holsters and returns false.
        if (m_WeaponList.Count == 0)
        {
            return false;
        }

        if (WeaponToToggleTo >= m_WeaponList.Count)
        {
            //Validate weapon is last weapon
            WeaponToToggleTo = m_WeaponList.Count - 1;
        }

        // toggle weapon out if not out
        if (m_CurrentWeapon == -1 && WeaponToToggleTo >= 0)
        {
            GetWeaponOut();
            return true;
        }

        PutWeaponAway();
        return false;
    }

    public int GetWeaponIndex( WeaponType _weaponType )
    {
        // Returns -1 when the type is not held.
        return m_WeaponList.FindIndex( _w => _w.GetWeaponType() == _weaponType );
    }

    public void SetWeapon( int _weaponIdx )
    {
        // -1 holsters. Other out-of-range values are ignored.
        if (_weaponIdx == -1)
        {
            PutWeaponAway();
        }
        else if (_weaponIdx >= 0 && _weaponIdx < m_WeaponList.Count)
        {
            var w = GetWeapon();
            if (w != null)
            {
                w.StopShooting();
            }

            // Slot 0 becomes the target only when toggling to the pistol is allowed. Otherwise the
            // existing target is drawn instead.
            if (_weaponIdx > 0 || m_CanToggleToPistol )
            {
                WeaponToToggleTo = _weaponIdx;
            }

            GetWeaponOut();
        }
    }

    public int SetPreviousWeapon()
    {
        // For example, current 2 gives 1; current 0 stays 0 and makes no call; current -1 gives
        // max(-2,0)=0, which differs, so slot 0 is drawn.
        int weaponIndex = Mathf.Max( m_CurrentWeapon - 1, 0 );

        if (weaponIndex != m_CurrentWeapon)
        {
            SetWeapon( weaponIndex );
        }

        return m_CurrentWeapon;
    }

    public int ActiveWeaponIdx
    {
        // While nothing is out, this reports the queued slot (-1 if none), so callers see the
        // incoming weapon during a switch.
        get { return m_CurrentWeapon == -1 ? m_QueueGetWeaponOut : m_CurrentWeapon; }
    }

    public WeaponType GetActiveWeaponType()
    {
        var weapon = GetWeapon( ActiveWeaponIdx );
        return weapon != null ? weapon.GetWeaponType() : WeaponType.Max;
    }

    void WeaponUpdate()
    {
        m_CurrentAmmoRegen = 0.0f;

        if (m_Modifiers != null)
        {
            // Regen is applied only when the additive modifier is positive. It is scaled by frame
            // time, so the value is per second; for example, 0.5 at 60 fps adds about 0.0083 packs
            // per frame to every weapon.
            m_CurrentAmmoRegen = m_Modifiers.GetModifierAdditive( ModifierType.AmmoRegen );

            if (m_CurrentAmmoRegen > 0)
            {
                AddAmmo( m_CurrentAmmoRegen*Time.deltaTime );
            }
        }

        foreach (Weapon weapon in m_WeaponList)
        {
            if (weapon != null)
            {
                weapon.Update();
            }
        }
    }

    public bool HasWeaponOut()
    {
        return m_CurrentWeapon >= 0;
    }

    public WeaponType GetCurrentWeaponType()
    {
        var weapon = GetWeapon();
        return weapon != null ? weapon.GetWeaponType() : WeaponType.Max;
    }

    public WeaponType GetWeaponTypeToToggleTo()
    {
        var weapon = GetWeaponToToggleTo();
        return weapon != null ? weapon.GetWeaponType() : WeaponType.Max;
    }

    public WeaponType GetWeaponType( int _weaponIdx )
    {
        var weapon = GetWeapon( _weaponIdx );
        return weapon != null ? weapon.GetWeaponType() : WeaponType.Max;
    }

    public int GetCurrentWeaponIndex()
    {
        return m_CurrentWeapon;
    }

    public bool HasPistolOut()
    {
        // "Pistol out" means slot 0 is drawn, whatever class that slot holds.
        return HasWeaponOut() && GetCurrentWeaponIndex() == 0;
    }

    public Weapon GetWeapon()
    {
        // An index past the end is logged and gives null, and -1 also gives null.
        if (m_CurrentWeapon >= m_WeaponList.Count)
        {
            Debug.LogError( "GetWeapon m_CurrentWeapon out of range " + m_CurrentWeapon + " m_WeaponList.Count " + m_WeaponList.Count + " owner " + Utils.fullname( m_Owner.transform ), m_Owner.gameObject );
            return null;
        }

        if (m_CurrentWeapon < 0) {return null;}
        return m_WeaponList[m_CurrentWeapon];
    }

    public Weapon GetWeaponToToggleTo()
    {
        if (WeaponToToggleTo < 0 || WeaponToToggleTo >= m_WeaponList.Count)
        {
            return null;
        }

        return m_WeaponList[WeaponToToggleTo];
    }

    public int GetNextWeaponID()
    {
        // For example, with 3 weapons, current 2 wraps to 0 and current -1 gives 0. On an empty
        // list, 0 fails the second check and becomes -1.
        int id = m_CurrentWeapon + 1;
        if (id >= m_WeaponList.Count)
        {
            id = 0;
        }
        if (id >= m_WeaponList.Count)
        {
            id = -1;
        }

        return id;
    }

    public Weapon GetBestWeapon()
    {
        if (m_WeaponList.Count == 0)
        {
            return null;
        }

        // "Best" means the last slot. Because only non-one-hand weapons are appended, that is the
        // most recently appended weapon, or the one-hand weapon when it is the only one.
        return m_WeaponList[m_WeaponList.Count - 1];
    }

    public Weapon GetLeftWeapon()
    {
        if (m_WeaponList.Count < 2)
        {
            return null;
        }

        // Chosen purely by position: slot 1 here and slot 0 for GetRightWeapon.
        return m_WeaponList[1];
    }

    public Weapon GetRightWeapon()
    {
        if (m_WeaponList.Count < 1)
        {
            return null;
        }

        return m_WeaponList[0];
    }

    public void AddAmmo( float ammoPacks = 1f )
    {
        // Every held weapon gets the same amount, which defaults to one pack.
        foreach (Weapon weapon in m_WeaponList)
        {
            weapon.AddAmmo( ammoPacks );
        }
    }

    public void ClearTempAmmo()
    {
        m_WeaponList[m_CurrentWeapon].ClearTempAmmo();
    }


    void ShowDebugFireArc()
    {
        if (m_CurrentWeapon >= 0)
        {
            m_WeaponList[m_CurrentWeapon].ShowDebugFireArc();
        }
    }

    public void ReloadFinished()
    {
        // Only when a right-hand node exists: each weapon that needs reloading finishes its
        // reload. The drawn weapon then finishes again regardless.
        if (GetWeaponNodeRight() != null)
        {
            for (int i = 0; i < m_WeaponList.Count; ++i)
            {
                if (m_WeaponList[i].NeedsReloading())
                {
                    m_WeaponList[i].ReloadFinished();
                }
            }
        }

        if (m_CurrentWeapon >= 0)
        {
            m_WeaponList[m_CurrentWeapon].ReloadFinished();
        }
    }

    public string DebugInfo()
    {
        string ret = string.Empty;

        for (int i = 0; i < m_WeaponList.Count; ++i)
        {
            if (m_WeaponList[i] != null)
            {
                ret += i + ": " + m_WeaponList[i].m_Physical + " Type: " + m_WeaponList[i].GetWeaponType() + "\n";
            }
        }

        return ret;
    }

    public Weapon GetWeapon( int index )
    {
        return index < 0 || index >= m_WeaponList.Count ? null : m_WeaponList[index];
    }

    public Weapon GetWeapon( WeaponType _weaponType )
    {
        return m_WeaponList.FirstOrDefault( _w => _w.GetWeaponType() == _weaponType );
    }

    public void TriggerShowHideEvent( bool _show )
    {
        for (int i = 0; i < m_WeaponList.Count; ++i)
        {
            // Forwards the show or hide flag to every weapon. A hide with a queued slot completes
            // the switch GetWeaponOut started, and the queue is cleared afterwards.
            m_WeaponList[i].SetShowHideEvent( _show );
        }

        if (!_show && m_QueueGetWeaponOut > -1)
        {
            GetWeaponOut();
            m_QueueGetWeaponOut = -1;
        }
    }

    void SetCurrentWeapon( int index,
                           bool _hideCurrent = true,
                           bool _immediate = false )
    {
        var items = GetComponent<Items>();

        // The order matters. The old weapon is hidden and its augmentation effects removed while
        // GetCurrentWeaponType still returns its type, before the index changes. With _hideCurrent
        // false the old weapon stays visible, as GetAllWeaponsOut relies on.
        if (m_CurrentWeapon != -1 && _hideCurrent)
        {
            HideCurrentWeapon( m_CurrentWeapon, _immediate );

            if (items != null)
            {
                items.RemoveWeaponAugmentationEffects( GetCurrentWeaponType() );
            }
        }

        CurrentWeapon = index;

        if (m_CurrentWeapon != -1)
        {
            var weaponClass = m_WeaponList[m_CurrentWeapon].GetClass();

            // Augmentation effects are added only for non-one-hand weapons.
            if (items != null && weaponClass != WeaponClass.OneHand)
            {
                items.AddWeaponAugmentationEffects( GetCurrentWeaponType() );
            }

            ShowWeapon( m_CurrentWeapon );
        }

        // The away or out event fires after the weapon is shown and its abilities are refreshed.
        if (m_CurrentWeapon == -1 && OnWeaponAway != null)
        {
            OnWeaponAway();
        }
        else if (m_CurrentWeapon != -1 && OnWeaponOut != null)
        {
            OnWeaponOut();
        }
    }

    public bool HasFullAmmo()
    {
        // An empty list counts as full.
        for (int i = 0; i < m_WeaponList.Count; ++i)
        {
            if (!m_WeaponList[i].HasFullAmmo())
            {
                return false;
            }
        }

        return true;
    }

    public void GetFXIDsMask( ref BitArray mask )
    {
        // Sets bit 8 while ammo is regenerating and some weapon is not full.
        if (m_CurrentAmmoRegen > 0 && !HasFullAmmo()) {mask[8] = true;}
    }

    public bool HasAPistol()
    {
        foreach (var weapon in m_WeaponList)
        {
            if (weapon.GetClass() == WeaponClass.OneHand)
            {
                return true;
            }
        }

        return false;
    }

    internal float GetSuspicion()
    {
        // Owners that can arrest contribute no suspicion.
        if ((m_Owner.m_AIAbilities & AIAbilities.CanArrest) != 0)
        {
            return 0;
        }

        // For example, a drawn weapon with a multiplier of 0.5 and two weapons reporting 5 each
        // gives 40 + 10 = 50. With nothing drawn, only the per-weapon amounts count.
        float suspicion = (HasWeaponOut()) ? 80f : 0f;
        if (m_Modifiers != null)
        {
            suspicion *= m_Modifiers.GetModifier( ModifierType.WeaponOutSuspicionMultiplier );
        }
        for (int i = 0; i < m_WeaponList.Count; ++i)
        {
            suspicion += m_WeaponList[i].GetSuspicion();
        }

        return suspicion;
    }

    public float GetTimeLastShot( bool includeSilenced )
    {
        // Starts very low so any real shot time wins. With no weapons, -10000000 is returned.
        float lastShootTime = -10000000f;

        for (int i = 0; i < m_WeaponList.Count; ++i)
        {
            float time = m_WeaponList[i].GetTimeLastShot( includeSilenced );
            if (time > lastShootTime)
            {
                lastShootTime = time;
            }
        }

        return lastShootTime;
    }

    public void SetInfiniteAmmoOnAllWeapons( bool hasInfiniteAmmo )
    {
        // Starts at 1, so the weapon at index 0 keeps its current setting.
        for (var i = 1; i < m_WeaponList.Count; ++i)
        {
            m_WeaponList[i].InfiniteAmmo = hasInfiniteAmmo;
        }
    }

    public WeaponType GetBestWeaponType()
    {
        return GetBestWeapon() != null ? GetBestWeapon().GetWeaponType() : WeaponType.Max;
    }

    public void SetWeaponToToggleTo( WeaponType _weaponType )
    {
        // A type that is not held maps to -1, which clears the target.
        WeaponToToggleTo = GetWeaponIndex( _weaponType );
    }

    public void OnWeaponTypeToToggleToChanged( WeaponType _weaponType )
    {
        // The hook stores the value and notifies listeners. It runs from the property setter on a
        // host and from OnDeserialize on clients.
        Networkm_WeaponTypeToToggleTo = _weaponType;
        NotifyWeaponChanged();
    }

    public void ForceNextShotHit( int _weaponIdx )
    {
        if (m_WeaponList.Count > _weaponIdx)
        {
            m_WeaponList[_weaponIdx].m_NextBulletHits = true;
        }
    }

    public bool WeaponCharging( int _weaponIdx )
    {
        return (m_WeaponList != null && m_WeaponList.Count > _weaponIdx && m_WeaponList[_weaponIdx].IsCharging());
    }

    public WeaponType Networkm_WeaponTypeToToggleTo
    {
        get { return m_WeaponTypeToToggleTo; }
        set
        {
            uint dirtyBit = 1u;
            // On a host, the hook runs once. The guard stops recursion, because the hook itself
            // assigns this property. SetSyncVar then marks dirty bit 1.
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                OnWeaponTypeToToggleToChanged( value );
                base.syncVarHookGuard = false;
            }
            base.SetSyncVar( value, ref m_WeaponTypeToToggleTo, dirtyBit );
        }
    }

    public override bool OnSerialize( NetworkWriter writer, bool forceAll )
    {
        // forceAll writes the value alone as an Int32, with no mask, and reports that something
        // was written.
        if (forceAll)
        {
            writer.Write( (Int32)m_WeaponTypeToToggleTo );
            return true;
        }
        bool writenSomething = false;
        // In a delta, the dirty mask is written first, followed by the value when bit 1 is set. A
        // clean delta still writes the mask but returns false.
        if ((base.syncVarDirtyBits & 1u) != 0u)
        {
            if (!writenSomething)
            {
                writer.WritePackedUInt32( base.syncVarDirtyBits );
                writenSomething = true;
            }
            writer.Write( (Int32)m_WeaponTypeToToggleTo );
        }
        if (!writenSomething)
        {
            writer.WritePackedUInt32( base.syncVarDirtyBits );
        }
        return writenSomething;
    }

    public override void OnDeserialize( NetworkReader reader, bool initialState )
    {
        // Mirrors OnSerialize. The initial state reads the raw value without the hook, while a
        // delta reads the mask first and passes the value through the hook so NotifyWeaponChanged
        // fires.
        if (initialState)
        {
            m_WeaponTypeToToggleTo = (WeaponType)reader.ReadInt32();
            return;
        }
        int num = (int)reader.ReadPackedUInt32();
        if ((num & 1) != 0)
        {
            OnWeaponTypeToToggleToChanged( (WeaponType)reader.ReadInt32() );
        }
    }
}
