using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Class to control what kind of abilities an Object has
/// </summary>
public class Abilities : MonoBehaviour, IAmmoReciever, IEffectCanHazSome, ILoadSave, Assets.Scripts.ui.IToolTipQuery
{
    /// <summary>
    /// IAbilitiesToAllowQuery is a query to return a list of IDs of abilities to allow to an abilities component, null means to allow all.
    /// </summary>
    public interface IAbilitiesToAllowQuery
    {
        List<int> GetAbilitiesToAllow();
    }

    /// <summary>
    /// Input actions that abilities take away, as bits of UID's input action mask
    /// (1 &lt;&lt; InputControl.ActionStateType).
    /// </summary>
    public enum Actions
    {
        actSuppressed = 1 << (int)InputControl.ActionStateType.DoAbility,
    }

    /// <summary>
    /// What abilities the entity has by default
    /// </summary>
    public List<int> m_DefaultAbilityIds = new List<int>();
    /// <summary>
    /// Used in some abilities to override the current entities group.
    /// </summary>
    [Tooltip("Used in some abilities to override the current entities group.")]
    public GroupID m_OverrideGroup;

    protected System.Action<Abilities> m_AbilitiesChanged;

    /// <summary>
    /// Gets or sets the abilities changed event. This is fired when the abilities list is modified.
    /// </summary>
    /// <value>The abilities changed.</value>
    public System.Action<Abilities> AbilitiesChanged { get { return m_AbilitiesChanged; } set { m_AbilitiesChanged = value; } }

    // Abilities by ID
    Dictionary<int, Ability> m_Abilities = new Dictionary<int, Ability>();
    // Abilities List
    List<Ability> m_AbilitiesList = new List<Ability>();
    // Count of each ability ID
    Dictionary<int, int> m_AbilityIDCount = new Dictionary<int, int>();

    public AbilityManager m_AbilityManager;
    Modifiers m_Modifiers;
    UID m_UID;
    bool m_Started;
    List<int> m_AbilitiesToAllow;

    int m_BroadcastIDAddAbility = -1;
    int m_BroadcastIDRemoveAbility = -1;

    public void FromSave( SaveComponentBase _parent ) {}
    /// <summary>
    /// The collection starts empty; this constructor fills in no abilities.
    /// </summary>
    public SaveComponentBase CreateSave() { return new SaveAbilities(this); }

    /// <summary>
    /// Collection of a list of abilities we're saving.
    /// </summary>
    public class SaveAbilities : SaveComponentBase
    {
        public List<Ability.SaveAbility> m_abilities = new List<Ability.SaveAbility>();

        public SaveAbilities()
        {
        }

        public SaveAbilities(Abilities parent)
        {
        }

        public override int GetDelayOffset()
        {
            // A value of 1 is returned as this save's delay offset.
            return 1;
        }
    }

    public bool Started {
        get {
            return m_Started;
        }
    }

    public int[] GetAbilityIDArray()
    {
        return m_Abilities.Keys.ToArray();
    }

    void Awake()
    {
        m_AbilityIDCount.Clear();

        m_Modifiers = GetComponent<Modifiers>();
        m_UID = GetComponent<UID>();
        uint id = m_UID.GetID();

        // The broadcast keys are built from the UID, so each object gets its own add and remove
        // channels. This is why the UID must already be set up when Awake runs.
        m_BroadcastIDAddAbility = ValueBroadcaster.GetIDIndex(id + "_ADD_ABILITY");
        m_BroadcastIDRemoveAbility = ValueBroadcaster.GetIDIndex(id + "_REMOVE_ABILITY");
        VerifyComponentOrder();
    }

    void VerifyComponentOrder()
    {
        MonoBehaviour[] entries = GetComponents<MonoBehaviour>();
        // IndexOf returns -1 for a missing UID, and this check does not flag that case. The check
        // only reports a UID component that is placed after this one.
        if (entries.IndexOf(m_UID) > entries.IndexOf(this))
        {
            Debug.LogError(string.Format("{0} must be before {1} in component list in game object {2}", typeof(UID), typeof(Abilities), gameObject.name));
        }
    }

    void Start()
    {
        if (NetworkClient.active)
        {
            // On a network client, default abilities wait until the input control has a client.
            // Until then Started stays false and no defaults exist.
            this.DoWhenTrue(() => Manager.GetInputControl().m_Client != null, StartAbilities);
        }
        else
        {
            StartAbilities();
        }
    }

    void StartAbilities()
    {
        // Default Abilities
        foreach (int def in m_DefaultAbilityIds)
        {
            AddAbility(def);
        }
        // Started becomes true only after every default ability has been added, and the duplicate
        // defaults are counted.
        m_Started = true;
    }

    /// <summary>
    /// Adds the abilities to the monobehaviour based off the passed in ids.
    /// </summary>
    /// <param name="ids">Ids.</param>
    public List<Ability> AddAbilities(int[] ids)
    {
        List<Ability> addedAbilities = new List<Ability>();
        foreach (int id in ids)
        {
            Ability newAbility = AddAbility(id);
            if (newAbility != null)
            {
                addedAbilities.Add(newAbility);
            }
        }
        return addedAbilities;
    }

    /// <summary>
    /// Adds the ability to the monobehaviour based off the passed in id.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="_iData">ItemInInventory with overrides</param>
    public Ability AddAbility( int id, ItemManager.ItemData _iData = null )
    {
        AbilityManager abilityManager = Manager.GetAbilityManager();
        if ( m_Abilities.ContainsKey( id ) )
        {
            Debug.LogWarning( name + " already has an ability of type " + abilityManager.GetAbilityName( id ) );
            // A duplicate add only raises the count; no second instance is created and no add
            // broadcast or change event fires. RemoveAbility must then be called as many times as
            // AddAbility before the ability is really removed.
            m_AbilityIDCount[id]++;             // Add count to indicate double ability
            return m_Abilities[id];
        }

        // The count is set and the add broadcast fires before creation. If CreateAbility returns
        // null, the ID stays counted while HasAbility reports false, and a later add of the same
        // ID goes through this path again.
        m_AbilityIDCount[id] = 1;
        ValueBroadcaster._Broadcast ( m_BroadcastIDAddAbility, id );

        Ability newAbility = abilityManager.CreateAbility( id, transform );
        if ( newAbility != null )
        {
            newAbility.ApplyOverrides( _iData );

            m_Abilities.Add( id, newAbility );
            m_AbilitiesList.Add( newAbility );
            newAbility.Add();

            NotifyChanged();
        }
        return newAbility;
    }

    /// <summary>
    /// Determines whether this instance has ability the specified abilityId.
    /// </summary>
    /// <returns>true</returns>
    /// <c>false</c>
    /// <param name="abilityId">Ability identifier.</param>
    public bool HasAbility(int abilityId)
    {
        return m_Abilities.ContainsKey(abilityId);
    }

    void NotifyChanged()
    {
        if (AbilitiesChanged != null)
        {
            AbilitiesChanged(this);
        }
    }

    /// <summary>
    /// Determines whether target Abilities component can accept the ability of the specified id and returns true or false.
    /// </summary>
    /// <returns><c>true</c> if this instance can add ability the specified id; otherwise, <c>false</c>.</returns>
    /// <param name="id">Identifier.</param>
    public bool CanAddAbility(int id)
    {
        return Manager.GetAbilityManager().GetData(id).IsValidOwner(m_UID);
    }

    /// <summary>
    /// Removes the abilities from the monobehaviour based off the passed in ids.
    /// </summary>
    /// <param name="ids">Ids.</param>
    public List<Ability> RemoveAbilities(int[] ids)
    {
        List<Ability> removedAbilities = new List<Ability>();
        foreach (int id in ids)
        {
            Ability removed = RemoveAbility(id);
            if (removed != null)
            {
                removedAbilities.Add(removed);
            }
        }
        return removedAbilities;
    }

    /// <summary>
    /// Removes the ability from the monobehaviour based off the passed in id.
    /// </summary>
    /// <param name="id">Identifier.</param>
    public Ability RemoveAbility(int id)
    {
        Ability retVal = null;

        if (m_Abilities.ContainsKey(id))
        {
            // Each call lowers the count by one. Cancel, Remove, the remove broadcast and the
            // change event only happen when the count reaches zero, so removing an ID that is not
            // held returns null and changes nothing.
            m_AbilityIDCount[id]--;
            if (m_AbilityIDCount[id] == 0)
            {
                m_AbilityIDCount.Remove(id);
                ValueBroadcaster._Broadcast(m_BroadcastIDRemoveAbility, id);
                // The ability is taken out of the list before Cancel and Remove run, so any
                // callback they trigger will not see it during iteration. It stays in the
                // dictionary until after Remove.
                m_AbilitiesList.Remove(m_Abilities[id]);
                m_Abilities[id].Cancel();
                m_Abilities[id].Remove();

                retVal = m_Abilities[id];
                m_Abilities.Remove(id);

                NotifyChanged();
            }
        }

        return retVal;
    }

    /// <summary>
    /// Returns the best AIAbility, by range, radius, and Ability
    /// </summary>
    public bool GetBestAIAbility( AIAbilities _want, out float range, out float radius, out Ability ability )
    {
        range = 0.0f;
        radius = 0.0f;
        ability = null;
        for ( int i = 0; i < m_AbilitiesList.Count; i++ )
        {
            Ability a = m_AbilitiesList[i];
            // The first match in list order wins, where list order is the order abilities were
            // added. It is not a ranking by range or radius, and range and radius stay 0 when
            // nothing matches.
            if ( !a.isPassive && !a.IsCoolingDown() && ( a.m_ProvidesAIAbility & _want ) != 0  )
            {
                ability = a;
                a.GetAOEData( out range, out radius );
                return( true );
            }
        }
        return( false );
    }

    void Update()
    {
        // Frames with a delta time below 0.001 seconds skip both ammo regeneration and ability
        // logic. This avoids near-zero regeneration steps, for example while the game is paused.
        if ( Time.deltaTime >= 0.001f )
        {
            DoAmmoRegen();
            for ( int i = 0; i < m_AbilitiesList.Count; i++ )
            {
                m_AbilitiesList[i].Logic ();
            }
        }
    }

    private void DoAmmoRegen() {
        if (m_Modifiers != null) {
            float modifierAdditive = m_Modifiers.GetModifierAdditive(ModifierType.AmmoRegen);
            if (modifierAdditive > 0f) {
                // Regeneration is scaled by frame time, so an additive of 0.5 gives half a pack
                // per second to every ability. Zero or negative modifiers add nothing.
                AddAmmo(modifierAdditive * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Does the ability check. id is the ID to check, abilityDelay will return the delay type, bool will return true if the ability can be done.
    /// </summary>
    /// <returns><c>true</c> if this instance do ability check the specified id; otherwise, <c>false</c>.</returns>
    /// <param name="id">Identifier.</param>
    /// <param name="abilityDelay">Ability delay.</param>
    public bool DoAbilityCheck(int id, out AbilityDelayType abilityDelay) {
        Ability ability = GetAbility(id);
        // When the result is false, abilityDelay is passive. It is a real delay type only when the
        // ability exists, is not passive and is not cooling down.
        abilityDelay = AbilityDelayType.passive;
        if (ability != null && !ability.isPassive && !ability.IsCoolingDown()) {
            abilityDelay = ability.GetDelayType();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Gets the ability.
    /// </summary>
    /// <returns>The ability.</returns>
    /// <param name="id">Identifier.</param>
    public Ability GetAbility(int id) {
        if (m_Abilities.ContainsKey(id)) {
            return m_Abilities[id];
        }
        return null;
    }

    public T GetAbility<T>( ) where T : Ability
    {
        return( m_Abilities.Where( ability => ability.Value is T ).Select( ability => ability.Value ).FirstOrDefault() as T );
    }

    public T[] GetAbilities<T>( ) where T : Ability
    {
        return( m_Abilities.Where( ability => ability.Value is T ).Select( ability => ability.Value ).Cast<T>().ToArray() );
    }

    public Ability GetAbilityByIndex( int index)
    {
        // A negative index is not rejected here and will throw. Dictionary value order is also not
        // guaranteed to match the order abilities were added.
        if ( index < m_Abilities.Count )
        {
            return m_Abilities.Values.ToArray()[ index ];
        }
        return null;
    }

    public List<Ability> AllAbilities()
    {
        List<Ability> l = m_Abilities.Values.ToList();
        return( l );
    }

    public List<Ability> HandleMouse ( RaycastHit[] hits, MouseButton mBtn, int clickCount, bool onlyUseAllowedAbilities )
    {
        List<Ability> usedAbilities = new List<Ability>();
        for(int i=0; i < m_AbilitiesList.Count; i++) {
            Ability a = m_AbilitiesList[i];
            // A null allow list means no restriction. onlyUseAllowedAbilities set to false
            // bypasses the list entirely.
            if ( !onlyUseAllowedAbilities || m_AbilitiesToAllow == null || m_AbilitiesToAllow.Contains( a.GetID() ) )
            {
                if ( a.HandleMouse( hits, mBtn, clickCount ) )
                    usedAbilities.Add( a );
            }
        }
        return( usedAbilities );
    }

    public List<Ability> HandleMouse ( RaycastHit hit, MouseButton mBtn, int clickCount, bool onlyUseAllowedAbilities )
    {
        List<Ability> usedAbilities = new List<Ability>();
        for(int i=0; i < m_AbilitiesList.Count; i++) {
            Ability a = m_AbilitiesList[i];
            if ( !onlyUseAllowedAbilities || m_AbilitiesToAllow == null || m_AbilitiesToAllow.Contains( a.GetID() ) )
            {
                if ( a.HandleMouse( hit, mBtn, clickCount ) )
                    usedAbilities.Add( a );
            }
        }
        return( usedAbilities );
    }

    public List<Ability> HandleUIButtonPress ( int abilityID, bool onlyUseAllowedAbilities )
    {
        List<Ability> usedAbilities = new List<Ability>();
        for(int i=0; i < m_AbilitiesList.Count; i++) {
            Ability a = m_AbilitiesList[i];
            if ( !onlyUseAllowedAbilities || m_AbilitiesToAllow == null || m_AbilitiesToAllow.Contains( a.GetID() ) )
            {
                // Every allowed ability that passes OwnerCheck receives the press. The flag tells
                // it whether it was the one targeted, so abilities other than abilityID may still
                // react.
                if ( a.OwnerCheck() && a.HandleUIButtonPress( a.GetID() == abilityID ) )
                    usedAbilities.Add( a );
            }
        }
        return( usedAbilities );
    }

    public List<Ability> HandleKeypress ( bool onlyUseAllowedAbilities )
    {
        List<Ability> usedAbilities = new List<Ability>();
        for(int i=0; i < m_AbilitiesList.Count; i++) {
            Ability a = m_AbilitiesList[i];
            if ( !onlyUseAllowedAbilities || m_AbilitiesToAllow == null || m_AbilitiesToAllow.Contains( a.GetID() ) )
            {
                if ( a.HandleKeyPress() )
                    usedAbilities.Add( a );
            }
        }
        return( usedAbilities );
    }

    /// <summary>
    /// Handles the mouse over.
    /// </summary>
    public List<Ability> HandleMouseOver ( RaycastHit[] hits, bool onlyUseAllowedAbilities, ref int _retIndex, bool _forceClear )
    {
        List<Ability> usedAbilities = new List<Ability>();
        for(int i=0; i < m_AbilitiesList.Count; i++) {
            Ability a = m_AbilitiesList[i];
            if ( !onlyUseAllowedAbilities || m_AbilitiesToAllow == null || m_AbilitiesToAllow.Contains( a.GetID() ) )
            {
                if ( a.HandleMouseOver( hits, ref _retIndex, _forceClear ) )
                    usedAbilities.Add( a );
            }
        }
        return( usedAbilities );
    }

    /// <summary>
    /// Fires all pretests for "Things to Look At" - returns bestindex found through pretests
    /// </summary>
    public int HandleMouseOverPreTest ( RaycastHit[] hits, bool onlyUseAllowedAbilities )
    {
        int retVal = -1;
        for(int i=0; i < m_AbilitiesList.Count; i++) {
            Ability a = m_AbilitiesList[i];
            if ( !onlyUseAllowedAbilities || m_AbilitiesToAllow == null || m_AbilitiesToAllow.Contains( a.GetID() ) )
            {
                int currentTestIndex = a.HandleMouseOverPreTest( hits );
                // Because && binds tighter than ||, this reads as "unset, or a smaller
                // non-negative index".
                if ( (retVal == -1) || (currentTestIndex < retVal) && (currentTestIndex>=0) )
                {
                    retVal = currentTestIndex;
                }
            }
        }
        return retVal;
    }

    /// <summary>
    /// Handles the message.
    /// </summary>
    public void HandleMessage( Message _msg )
    {
        for(int i=0; i < m_AbilitiesList.Count; i++) {
            m_AbilitiesList[i].HandleMessage ( _msg );
        }
    }

    /// <summary>
    /// Adds the ammo. 
    /// PARAM ammoPacks - the number of packs of ammo to add. A pack is determined via the item or some other mechanism
    /// </summary>
    public void AddAmmo( float ammoPacks = 1f )
    {
        for(int i=0; i < m_AbilitiesList.Count; i++) {
            m_AbilitiesList[i].AddAmmo( ammoPacks );
        }
    }

    /// <summary>
    /// Sets whether this unit is selected or not
    /// </summary>
    public void SetSelected(bool selected) {
        for (int i = 0; i < m_AbilitiesList.Count; i++) {
            m_AbilitiesList[i].UpdateEnabled();
        }
    }

    /// <summary>
    /// Removes all abilities.
    /// </summary>
    public void RemoveAllAbilities()
    {
        List<int> removeAbilities = new List<int>();
        // The IDs are copied first because RemoveAbility changes m_AbilitiesList while removing.
        // Each ID is removed once, so abilities added more than once lose one count but are kept.
        for(int i=0;i<m_AbilitiesList.Count;i++)
        {
            removeAbilities.Add(m_AbilitiesList[i].GetID());
        }
        RemoveAbilities(removeAbilities.ToArray());
    }

    void OnDestroy()
    {
        // Removal is skipped while the application quits, so no Cancel or Remove callbacks run
        // against objects that may already be destroyed.
        if ( !Manager.ApplicationQuitting )
        {
            RemoveAllAbilities();
        }
    }

    void Init()
    {
        UpdateAbilitiesToAllow();
        UpdateAllAvailable();
    }

    public void Death( float val )
    {
        // These refresh in the opposite order to Init. The availability update runs before the
        // allow list is rebuilt.
        UpdateAllAvailable();
        UpdateAbilitiesToAllow();
    }

    public void MSG_Regenerate( float val )
    {
        UpdateAllAvailable();
        UpdateAbilitiesToAllow();
    }

    public void MSG_KnockedOut( float val )
    {
        UpdateAllAvailable();
        UpdateAbilitiesToAllow();
    }

    void UpdateAllAvailable()
    {
        for ( int i = 0; i < m_AbilitiesList.Count; i++ )
        {
            m_AbilitiesList[ i ].UpdateAvailable();
        }
    }

    /// <summary>
    /// Returns true is all ammo is 100% full on all abilities;
    /// </summary>
    public bool HasFullAmmo()
    {
        for ( int i = 0; i < m_AbilitiesList.Count; i++ )
        {
            if ( !m_AbilitiesList[i].HasFullAmmo() )
            {
                return( false );
            }
        }
        return ( true );
    }

    /// <summary>
    /// Gets the FXID's needed for this entity
    /// </summary>
    public void GetFXIDsMask ( ref BitArray mask )
    {
        for ( int i = 0; i < m_AbilitiesList.Count; i++ )
        {
            Ability a = m_AbilitiesList[ i ];
            if (a is IEffectCanHazSome)
            {
                ( (IEffectCanHazSome)a).GetFXIDsMask ( ref mask );
            }
        }
    }

    public bool HasAbilitiesToAllow() {
        return( m_AbilitiesToAllow != null ); 
    }

    public bool IsAbilityAllowed( int id )
    {
        // An ID is allowed when there is no restriction list at all. An empty but non-null list
        // forbids every ID.
        return HasAbilitiesToAllow() == false || m_AbilitiesToAllow.Contains( id );
    }

    /// <summary>
    /// Called when this abilities holders weapon changes.
    /// </summary>
    public bool OnWeaponChange()
    {
        bool retVal = true;
        // Every ability is notified even after one returns false. The result is true only if all
        // of them accept the change.
        for ( int i = 0; i < m_AbilitiesList.Count; i++ )
        {
            if ( !m_AbilitiesList[ i ].OnWeaponChange() )
            {
                retVal = false;
            }
        }
        return( retVal );
    }

    /// <summary>
    /// Updates the abilities to allow based off the monobehaviours part of this component, setting any to inactive from the ones that are not found (those monobehaviours return an empty list == non null)
    /// </summary>
    public void UpdateAbilitiesToAllow()
    {
        IAbilitiesToAllowQuery[] interfaces = gameObject.GetInterfaces<IAbilitiesToAllowQuery>().ToArray();

        // Resetting to null before masking makes the first non-null query result become the list
        // itself. Each later result then intersects it, so the result never depends on a previous
        // call.
        m_AbilitiesToAllow = null;
        foreach ( var i in interfaces )
        {
            List<int> ids = i.GetAbilitiesToAllow ();
            MaskAbilitiesToAllow ( ids );
        }

        List<int> tempList = new List<int>(3);
        {
            bool allow = true;
            for ( int i = 0; i < m_AbilitiesList.Count; i++ )
            {
                Ability a = m_AbilitiesList[ i ];
                // IsAllowed returning false marks this ability as forced off.
                if (a.IsAllowed ())	// can be forced off
                {
                    tempList.Add( a.GetID () );
                }
                else
                {
                    allow = false;
                }
            }
            // Passing tempList narrows the list to the IDs of abilities that report IsAllowed.
            // That happens only when one ability is forced off or a restriction already exists.
            // With no restriction and every ability allowed, the list stays null, which means all
            // are allowed.
            if ( !allow || m_AbilitiesToAllow != null )// if there's already a list and something says all is forbidden; need to allow the behavior to restrict everything
            {
                MaskAbilitiesToAllow ( tempList );
            }

            for ( int i = 0; i < m_AbilitiesList.Count; i++ )
            {
                Ability a = m_AbilitiesList[ i ];
                if ( a is IAbilitiesToAllowQuery )
                {
                    // A null result from an ability's query means it imposes no restriction, so it
                    // is skipped rather than masked.
                    List<int> ids = ((IAbilitiesToAllowQuery)a).GetAbilitiesToAllow ();
                    if ( ids != null )
                    {
                        MaskAbilitiesToAllow ( ids );
                    }
                }
            }

            for ( int i = 0; i < m_AbilitiesList.Count; i++ )
            {
                m_AbilitiesList[ i ].UpdateEnabled();
            }
        }
    }

    private void MaskAbilitiesToAllow(List<int> newList) {
        if (m_AbilitiesToAllow == null) {
            // The caller's list is adopted by reference, not copied. Later masking calls then
            // remove entries from that same list object.
            m_AbilitiesToAllow = newList;
            return;
        }
        // Iterating backwards keeps RemoveAt from shifting indices that have not been visited yet.
        // The result is the intersection: for [1,2,3] masked with [2,3,4], entry 1 is removed and
        // [2,3] remains.
        for (int num = m_AbilitiesToAllow.Count - 1; num >= 0; num--) {
            if (!newList.Contains(m_AbilitiesToAllow[num])) {
                m_AbilitiesToAllow.RemoveAt(num);
            }
        }
    }

    /// <summary>
    /// Cancels all non passive abilities.
    /// </summary>
    public void CancelAllNONPassiveAbilities() {
        for (int i = 0; i < m_AbilitiesList.Count; i++) {
            Ability ability = m_AbilitiesList[i];
            if (!ability.isPassive) {
                ability.Cancel();
            }
        }
    }

    /// <summary>
    /// Cancels all passive abilities.
    /// </summary>
    public void CancelAllPassiveAbilities()
    {
        for ( int i = 0; i < m_AbilitiesList.Count; i++ )
        {
            Ability a = m_AbilitiesList[i];
            if ( a.IsAllowed() && a.isPassive )
            {
                a.Cancel ();
            }
        }
    }

    /// <summary>
    /// Restarts all passive abilities.
    /// </summary>
    public void RestartAllPassiveAbilities()
    {
        for ( int i = 0; i < m_AbilitiesList.Count; i++ )
        {
            Ability a = m_AbilitiesList[i];
            if ( a.isPassive && !a.IsActive() )
            {
                a.AdvanceAbility( null );
            }
        }
    }

    public string GetToolTipText( GameObject go )
    {
        string retVal = string.Empty;
        for ( int i = 0; i < m_AbilitiesList.Count; i++ )
        {
            Ability a = m_AbilitiesList[i];

            string tooltip = a.GetTargetToolTip ( go );
            if ( !string.IsNullOrEmpty( tooltip ) )
            {
                // Non-empty tooltips are joined with a newline and no trailing separator. For "A"
                // and "B" the result is "A\nB".
                if ( retVal.Length > 0 )
                {
                    retVal += "\n";
                }
                retVal += tooltip;
            }
        }
        return retVal;
    }

    /// <summary>
    /// Returns the suspicion of the abilities combined.
    /// </summary>
    public float GetSuspicion()
    {
        float retVal = 0f;
        for ( int i = 0; i < m_AbilitiesList.Count; i++ )
        {
            // Suspicion is a plain sum with no clamping. Two abilities at 0.4 and 0.7 give 1.1.
            retVal += m_AbilitiesList[i].GetSuspicion();
        }
        return retVal;
    }

    /// <summary>
    /// Transfers Abilities from the other abilities.
    /// </summary>
    public void TransferAbilities( Abilities otherAbilities )
    {
        // Transferring from itself is skipped. Each ability of this component is paired with the
        // same ID on the other component; that lookup returns null when the other component lacks
        // it.
        if ( otherAbilities != this )
        {
            foreach ( var a in this.m_AbilitiesList )
            {
                var ta = otherAbilities.GetAbility( a.GetID() );
                a.TransferFrom( ta );
            }
        }
    }

    /// <summary>
    /// Updates the ability and notify.
    /// </summary>
    public void UpdateAndNotify( int _abilityId )
    {
        Ability ability = GetAbility( _abilityId );
        if ( ability != null )
        {
            ability.UpdateAndNotify();
        }
    }

    /// <summary>
    /// Synchronizes the ability states.
    /// </summary>
    public void SyncAbilityStates()
    {
        foreach ( var ability in m_Abilities )
        {
            ability.Value.UpdateSyncedState();
        }
    }

    /// <summary>
    /// Updates all ability and notify.
    /// </summary>
    public void UpdateAndNotifyAll()
    {
        foreach ( var ability in m_Abilities )
        {
            ability.Value.UpdateAndNotify();
        }
    }
}
