/*
 * Builds and rebuilds a networked character's visible body from a BodyData record: it chooses a
 * rig, animator avatar and controller, instantiates mesh parts under a container, and tints its
 * own copies of the materials. A build starts in ReconstructBody and runs as the BuildBodyRoutine
 * coroutine, which configures the rig, the animator, the shield node and the body parts on
 * successive frames. The routine then raises OnWardrobeLoaded and takes a new build id from a
 * static counter shared by every Wardrobe, announcing it through WardrobeInstanceChanged. Wardrobe
 * type, sex and random seed are synced fields, written through the Network* setters and serialized
 * under a dirty-bit mask; the seed is the engine random seed while CreateRandomBodyData draws a
 * body. For each type and sex, the rig, controller, avatar, heavy-mesh and palette values that the
 * manager supplies take precedence over the inspector fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine.Networking;

/// <summary>
/// The GameObject needs an Animator: Awake caches it and ConfigureAnimator and ConfigureBodyBits
/// use it without a null check.
/// </summary>
public class Wardrobe : NetworkBehaviour, ILoadSave
{
    /// <summary>
    /// Gives the previous and new build ids; after a full build the old id is 0 because
    /// BuildBodyRoutine zeroes it first, while SetTrimColor passes the id it replaces.
    /// </summary>
    public delegate void OnWardrobeInstanceChanged(Wardrobe wardrobe, int oldBuildId, int newBuildId);
    /// <summary>
    /// Raised once per build, after all four configure steps and before the big-head scaling,
    /// physics cleanup and build-id assignment.
    /// </summary>
    public delegate void OnWardrobeLoadedDelegate();
    public class SaveWardrobe : SaveComponentBase
    {
        public SaveWardrobe()
        {
            
        }

        public SaveWardrobe(Wardrobe w)
        {
            
        }
    }

    private Animator m_Animator;
    /// <summary>
    /// Applied to the Animator at the end of each ConfigureBodyBits, so a change takes effect on
    /// the next build.
    /// </summary>
    private AnimatorCullingMode m_AnimationCullingMode = AnimatorCullingMode.CullUpdateTransforms;


	/// <summary>
	/// Synced under dirty bit 1; it is written through Networkm_WardrobeType so the bit gets set.
	/// </summary>
	[SyncVar] public WardrobeManager.WardrobeType m_WardrobeType;
	/// <summary>
	/// Synced under dirty bit 2. The value Both means undecided: Awake resolves it from the seed,
	/// and ReconstructBody falls back to Male if it is still Both.
	/// </summary>
	[SyncVar] public WardrobeManager.Sex m_Sex;
	/// <summary>
	/// When false, BuildBodyRoutine turns the Cloth components back on after its closing delay;
	/// when true, they stay as CreateBodyPart left them, disabled.
	/// </summary>
	public bool m_FacilyWillEnableCloth = false;
	
	[Tooltip("May be overridden by _WardrobeManager/WardrobeTypeConfigurations")]
    public bool m_UseHeavyMeshes = false;
	
	[Tooltip("May be overridden by _WardrobeManager/WardrobeTypeConfigurations")]
    public RigReference m_MaleRig;
	[Tooltip("May be overridden by _WardrobeManager/WardrobeTypeConfigurations")]
    public RigReference m_FemaleRig;
	[Tooltip("May be overridden by _WardrobeManager/WardrobeTypeConfigurations")]
    public RuntimeAnimatorController m_MaleController;
	[Tooltip("May be overridden by _WardrobeManager/WardrobeTypeConfigurations")]
    public RuntimeAnimatorController m_FemaleController;
	[Tooltip("May be overridden by _WardrobeManager/WardrobeTypeConfigurations")]
    public Avatar m_MaleAvatar;
	[Tooltip("May be overridden by _WardrobeManager/WardrobeTypeConfigurations")]
    public Avatar m_FemaleAvatar;
	[Tooltip("May be overridden by _WardrobeManager/WardrobeTypeConfigurations")]
    public string m_DefaultColorPaletteName;
    
    /// <summary>
    /// Destroyed by ConfigureShieldNode during every build.
    /// </summary>
    public Transform m_VisualReference;

    /// <summary>
    /// Starts at -1 until Awake replaces it with a generated seed; synced under dirty bit 4 and
    /// sent as a packed uint.
    /// </summary>
    [SyncVar] protected int m_RandomSeed = -1;
    /// <summary>
    /// When false, CreateBody destroys the rig's own skinned mesh once the new parts have been
    /// bound to its bones.
    /// </summary>
    public bool m_KeepOriginalSkinnedMesh = false;

    /// <summary>
    /// Holds either a male or female rig instantiated under the body container, or, when no rig
    /// prefabs resolve, an existing child RigReference; bones, weapon, shield and torch nodes all
    /// come from it.
    /// </summary>
    private RigReference m_CurrentRigReference;

    /// <summary>
    /// Indexed by the integer value of MaterialSlot; entries stay null where no material item
    /// exists. These are this body's own copies and DestroyMaterials frees them.
    /// </summary>
    private Material[] m_Materials;
    /// <summary>
    /// Assigned by CreateBodyPart to every renderer material whose name contains "Skin_".
    /// </summary>
    private Material m_SkinMaterial;

    /// <summary>
    /// Null means the next build draws a random body from the seed. OnDisable clears it, so a later
    /// rebuild regenerates it instead of reusing the old one.
    /// </summary>
    private BodyData m_BodyData = null;
    /// <summary>
    /// 0 means not built (see IsBuilt); BuildBodyRoutine resets it to 0 at the start of every
    /// build.
    /// </summary>
    protected int m_WardrobeBuildInstance = 0;

    /// <summary>
    /// The colour caches below are copied from the body data in CreateBody; SetTrimColor compares
    /// against the trim cache to skip no-op changes.
    /// </summary>
    private Color m_SkinColor = new Color();
    private Color m_HairColor1 = new Color();
    private Color m_HairColor2 = new Color();
    private Color m_UpperPrimaryColor = new Color();
    private Color m_UpperSecondaryColor = new Color();
    private Color m_LowerPrimaryColor = new Color();
    private Color m_LowerSecondaryColor = new Color();
    private Color m_TrimColor = new Color();

    /// <summary>
    /// Child object that parents the rig and all skinned parts; ConfigureRig destroys and recreates
    /// it on each build.
    /// </summary>
    private GameObject m_BodyContainer = null;


    /// <summary>
    /// True from the start of BuildBodyRoutine until just before OnWardrobeLoaded; while it is set,
    /// ReconstructBody called without an explicit sex returns without building.
    /// </summary>
    [HideInInspector] public bool m_BuildingBody = false;

    [Tooltip("Changes the materials on all child objects for this object")]
    public Transform m_StealthTransform;
    /// <summary>
    /// Per-slot mesh IDs that CreateRandomBodyData writes over the drawn IDs as its last mesh step.
    /// </summary>
    private List<WardrobeManager.WardrobeItemOverride> m_ItemOverrides = new List<WardrobeManager.WardrobeItemOverride>();
    /// <summary>
    /// Its alpha persists across SetXrayColor calls unless setAlpha is passed.
    /// </summary>
    private Color m_XrayColor = Color.white;
    
    public event OnWardrobeLoadedDelegate OnWardrobeLoaded;
    public event OnWardrobeInstanceChanged WardrobeInstanceChanged;

    public void FromSave(SaveComponentBase _parent)
    {

    }

    public SaveComponentBase CreateSave()
    {
        return new SaveWardrobe(this);
    }


    public int WardrobeBuildInstance
    {
        get { return m_WardrobeBuildInstance; }
    }

    /// <summary>
    /// Null when the manager has no override for this type and sex. Each getter below calls it
    /// again, so every access queries the manager.
    /// </summary>
    private WardrobeConfigData WardrobeTypeOverrideConfig
    {
        get { return GetWardrobeManager().GetWardrobeOverride(m_WardrobeType, m_Sex); }
    }

    public WardrobeConfigData WardrobeConfigData
    {
        // Without an override, returns a fresh config object constructed from this component
        // rather than a cached one.
        get { return WardrobeTypeOverrideConfig == null ? new WardrobeConfigData(this) : WardrobeTypeOverrideConfig; }
    }
    public Avatar FemaleAvatar
    {
        // Each getter from here on returns the override config's field when one exists and this
        // component's inspector field otherwise.
        get { return WardrobeTypeOverrideConfig != null ? WardrobeTypeOverrideConfig.m_FemaleAvatar : m_FemaleAvatar; }
    }

    public RuntimeAnimatorController FemaleController
    {
        get { return WardrobeTypeOverrideConfig != null ? WardrobeTypeOverrideConfig.m_FemaleController : m_FemaleController; }
    }

    public RigReference FemaleRig
    {
        get { return WardrobeTypeOverrideConfig != null ? WardrobeTypeOverrideConfig.m_FemaleRig : m_FemaleRig; }
    }

    public RuntimeAnimatorController MaleController
    {
        get { return WardrobeTypeOverrideConfig != null ? WardrobeTypeOverrideConfig.m_MaleController : m_MaleController; }
    }

    public RigReference MaleRig
    {
        get { return WardrobeTypeOverrideConfig != null ? WardrobeTypeOverrideConfig.m_MaleRig : m_MaleRig; }
    }

    public Avatar MaleAvatar
    {
        get { return WardrobeTypeOverrideConfig != null ? WardrobeTypeOverrideConfig.m_MaleAvatar : m_MaleAvatar; }
    }

    public bool UseHeavyMeshes
    {
        get { return WardrobeTypeOverrideConfig != null ? WardrobeTypeOverrideConfig.m_UseHeavyMeshes : m_UseHeavyMeshes; }
    }

    public string DefaultColorPaletteName
    {
        get { return WardrobeTypeOverrideConfig != null ? WardrobeTypeOverrideConfig.m_DefaultColorPaletteName : m_DefaultColorPaletteName; }
    }

    public Transform VisualReference
    {
        get { return m_VisualReference; }
    }
    public int RandomSeed
    {
        get { return m_RandomSeed; }
        // Goes through Networkm_RandomSeed so dirty bit 4 is set; changing the seed does not
        // rebuild the body.
        set { this.Networkm_RandomSeed = value; }
    }
    static private WardrobeManager GetWardrobeManager()
    {
        return Manager.GetWardrobeManager();
    }

    public Animator Animator
    {
        get { return m_Animator; }
    }

    /// <summary>
    /// The new mode is only applied at the next build.
    /// </summary>
    public AnimatorCullingMode AnimationCullingMode
    {
        get { return m_AnimationCullingMode; }
        set { m_AnimationCullingMode = value; }
    }

    public BodyData GetBodyData()
    {
        return m_BodyData;
    }

    /// <summary>
    /// Stores all four values but rebuilds only when the body data differs by value
    /// (BodyData.Equals), or when sex or type changes; a seed change alone does not rebuild.
    /// bodyData must not be null because its Equals is called. The rebuild passes an explicit sex,
    /// so it runs even while a build is in progress.
    /// </summary>
    public void SetBodyData(BodyData bodyData, WardrobeManager.Sex sex, int randomSeed, WardrobeManager.WardrobeType wardrobeType)
    {
        // With no previous body, m_BodyData is null, Equals returns false and a rebuild follows.
        bool shouldRebuild = !bodyData.Equals(m_BodyData) || sex != m_Sex || m_WardrobeType != wardrobeType;

        this.Networkm_Sex = sex;
        this.Networkm_WardrobeType = wardrobeType;
        m_BodyData = bodyData;
        this.Networkm_RandomSeed = randomSeed;
        if (shouldRebuild)
        {
            ReconstructBody(m_Sex);
        }
    }

    public bool IsDestroyed()
    {
        // UnityEngine.Object overloads ==, so a destroyed component compares equal to null even
        // while the C# reference still exists.
        if(this == null)
        {
            return true;
        }

        return false;
    }

    public static int GenerateRandomSeed()
    {
        // Scales the engine's Random.value in the 0 to 1 range into an integer seed.
        return (int)(UnityEngine.Random.value * 2.1474836e+09f);
    }

    public static WardrobeManager.Sex GenerateRandomSex()
    {
        return UnityEngine.Random.value < 0.5f ? WardrobeManager.Sex.Male : WardrobeManager.Sex.Female;
    }

    /// <summary>
    /// The draw sits between the push and pop of the seed, so the sex returned depends on the seed
    /// passed in.
    /// </summary>
    public static WardrobeManager.Sex GenerateRandomSex(int seed)
    {
        Utils.PushSetRandomSeed(seed);
        WardrobeManager.Sex sex = GenerateRandomSex();
        Utils.PopRandomSeed();
        return sex;
    }

    /// <summary>
    /// Each instance gets a fresh seed, and a sex of Both is then settled from that seed. The
    /// big-head subscription is removed again in OnDestroy.
    /// </summary>
    private void Awake()
    {
        this.Networkm_RandomSeed = GenerateRandomSeed();
        DebugOptions.Get().OnBigHeadModeUpdated += OnBigHeadModeUpdated;
        if (m_Sex == WardrobeManager.Sex.Both)
        {
            this.Networkm_Sex = GenerateRandomSex(m_RandomSeed);
        }
        m_Animator = GetComponent<Animator>();
    }

    private void OnDisable()
    {
        // Dropping the body data makes the next build draw a new random body from the seed.
        m_BodyData = null;
    }

    /// <summary>
    /// Builds only if nothing set body data first; SetBodyData or RebuildBodyFromData called before
    /// Start already start their own build.
    /// </summary>
    private void Start()
    {
        if (m_BodyData == null)
        {
            ReconstructBody();
        }
    }

    public override void OnStartClient()
    {
        // Passing Both keeps the synced m_Sex and skips the call if a build is already running.
        ReconstructBody(WardrobeManager.Sex.Both);
        base.OnStartClient();
    }

    /// <summary>
    /// Copies the inspector fields and synced values, not the override config, the palette name or
    /// the item overrides. The body data is copied deeply so the two wardrobes share no arrays, and
    /// nothing is rebuilt here.
    /// </summary>
    public void CopyFrom(Wardrobe otherWardrobe)
    {
        this.Networkm_WardrobeType = otherWardrobe.m_WardrobeType;
        this.Networkm_Sex = otherWardrobe.m_Sex;
        this.m_MaleRig = otherWardrobe.m_MaleRig;
        this.m_FemaleRig = otherWardrobe.m_FemaleRig;
        this.m_MaleController = otherWardrobe.m_MaleController;
        this.m_FemaleController = otherWardrobe.m_FemaleController;
        this.m_MaleAvatar = otherWardrobe.m_MaleAvatar;
        this.m_FemaleAvatar = otherWardrobe.m_FemaleAvatar;
        m_AnimationCullingMode = otherWardrobe.m_AnimationCullingMode;
        this.Networkm_RandomSeed = otherWardrobe.m_RandomSeed;
        this.m_UseHeavyMeshes = otherWardrobe.m_UseHeavyMeshes;
        this.m_BodyData = otherWardrobe.m_BodyData != null ? otherWardrobe.m_BodyData.Copy() : null;
    }

    /// <summary>
    /// Writes into the inspector fields only, so a manager override for this type and sex still
    /// wins in the getters.
    /// </summary>
    public void CopyFrom(WardrobeConfigData otherData)
    {
        this.m_MaleRig = otherData.m_MaleRig;
        this.m_FemaleRig = otherData.m_FemaleRig;
        this.m_MaleController = otherData.m_MaleController;
        this.m_FemaleController = otherData.m_FemaleController;
        this.m_MaleAvatar = otherData.m_MaleAvatar;
        this.m_FemaleAvatar = otherData.m_FemaleAvatar;
        this.m_UseHeavyMeshes = otherData.m_UseHeavyMeshes;
        this.m_DefaultColorPaletteName = otherData.m_DefaultColorPaletteName;
    }

    
    /// <summary>
    /// Does nothing until a rig with a head bone exists. BuildBodyRoutine calls it after each build
    /// because a new rig starts at normal scale.
    /// </summary>
    public void OnBigHeadModeUpdated(bool bigHeadMode)
    {
        Transform head = GetBodySlotBone(WardrobeManager.BodySlot.Head);
        if (head != null)
        {
            if (bigHeadMode)
            {
                // Big-head mode scales the head bone uniformly to 3.7 times its size.
                head.localScale = Vector3.one * 3.7f;
            }
            else
            {
                head.localScale = Vector3.one;
            }
        }
    }
    
    /// <summary>
    /// An explicit sex always starts a build, restarting any running one; Both builds only when no
    /// build is running. For example, OnStartClient during an ongoing build does nothing, whereas
    /// SetBodyData with Female restarts the build.
    /// </summary>
    public void ReconstructBody(WardrobeManager.Sex sex = WardrobeManager.Sex.Both)
    {
        if (sex != WardrobeManager.Sex.Both)
        {
            this.Networkm_Sex = sex;
        }
        else if (m_BuildingBody)
        {
            return;
        }
        if (m_Sex == WardrobeManager.Sex.Both)
        {
            Debug.LogError("Wardrobe sex is set to both: "+ this.name);
            // A sex still undecided at this point is forced to Male after the logged error.
            this.Networkm_Sex = WardrobeManager.Sex.Male;
        }
        DoBuildBody();
    }

    private void DoBuildBody()
    {
        // StopAllCoroutines cancels any half-finished build, including its delayed cloth enable,
        // and any other coroutine running on this component.
        StopAllCoroutines();
        StartCoroutine(BuildBodyRoutine());
    }

    /// <summary>
    /// Each step waits a frame before the next. The order matters: ConfigureRig creates the
    /// container and rig that ConfigureShieldNode and ConfigureBodyBits read, and ConfigureAnimator
    /// binds the avatar before parts are added.
    /// </summary>
    private IEnumerator BuildBodyRoutine()
    {
        // IsBuilt reports false for the whole build until AssignBuildInstance runs.
        m_WardrobeBuildInstance = 0;
        m_BuildingBody = true;
        AIEntity aiEntity = GetComponent<AIEntity>();
        ConfigureRig(aiEntity);

        yield return null;

        ConfigureAnimator();
        yield return null;

        ConfigureShieldNode();
        yield return null;

        ConfigureBodyBits(aiEntity);
        yield return null;

        // The flag is cleared before the event, so a handler that calls ReconstructBody without a
        // sex is not ignored.
        m_BuildingBody = false;
        if(OnWardrobeLoaded != null)
        {
            OnWardrobeLoaded();
        }
        yield return null;

        OnBigHeadModeUpdated(DebugOptions.GetUser().m_BigHeadMode);

        if (aiEntity != null)
            aiEntity.Log("Finish rebuild rig ");

        // Runs after the parts exist so that rigidbodies brought in by instantiated parts are
        // included.
        DeletePhysics();
        AssignBuildInstance();

        if (aiEntity != null)
        {
            aiEntity.SetDefaultStateOfWeapon();
        }

        // X-ray setup comes after the parts exist so that it covers the new renderers.
        Xray.AddXrays(gameObject, XrayColor);

        // Cloth that CreateBodyPart disabled stays off through five end-of-frame waits and half a
        // second. A rebuild during this window stops this routine, and the new routine does its
        // own enabling.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.5f);

        if (!m_FacilyWillEnableCloth) 
        {
            // Passing true also finds Cloth on inactive children.
            Cloth[] cloths = GetComponentsInChildren<Cloth>(true);
            foreach (Cloth cl in cloths)
            {
                cl.enabled = true;
            }
        }
    }

    /// <summary>
    /// Rigidbodies named with the "Suppress" prefix are always destroyed, while those with the
    /// "Cloth" prefix are destroyed only when no Cloth component exists under this object. The
    /// rigidbody search skips inactive children; the Cloth search includes them.
    /// </summary>
    private void DeletePhysics()
    {
        Rigidbody[] childRigidBodies = this.GetComponentsInChildren<Rigidbody>();
        Cloth[] cloth = this.GetComponentsInChildren<Cloth>(true);
        for (int i = 0; i < childRigidBodies.Length; i++)
        {
            if (cloth.Length == 0 && childRigidBodies[i].name.StartsWith("Cloth"))
            {
                Manager.Destroy(childRigidBodies[i].gameObject);
            }
            if (childRigidBodies[i].name.StartsWith("Suppress"))
            {
                Manager.Destroy(childRigidBodies[i].gameObject);
            }
        }
    }

    /// <summary>
    /// The counter is static, so ids are unique across all wardrobes and never 0. For example, the
    /// first build anywhere gets 1 and the next build of any wardrobe gets 2.
    /// </summary>
    private void AssignBuildInstance()
    {
        int oldBuildInstance = m_WardrobeBuildInstance;
        m_WardrobeBuildInstance = m_NextWardrobeConfigurationId++;
        if(WardrobeInstanceChanged != null)
        {
            WardrobeInstanceChanged(this, oldBuildInstance, m_WardrobeBuildInstance);
        }
    }

    public void RebuildBodyFromData(BodyData bodyData, WardrobeManager.Sex sex, WardrobeManager.WardrobeType wardrobeType)
    {
        // The data is stored without comparison; with an explicit sex the rebuild always happens,
        // but with Both it is skipped while another build runs.
        this.m_BodyData = bodyData;
        this.Networkm_WardrobeType = wardrobeType;
        ReconstructBody(sex);
    }

    /// <summary>
    /// Picks the mesh index a slot keeps when blending two bodies, where 0 means empty. For
    /// example, on a non-accessory slot whose source item is unusable for this type and sex, the
    /// original index is returned if it is usable. Accessory options other than None and Copy skip
    /// the new item and fall through to the original.
    /// </summary>
    protected int ResolveMeshItem(WardrobeManager.WardrobeType wardrobeType, WardrobeManager.Sex sex, int originalMeshItemIndex, int newMeshItemIndex, WardrobeManager.BodySlot slot, WardrobeManager.AccessoryOptions accessoryOption)
    {
        WardrobeManager.MeshItem originalMeshItem = GetWardrobeManager().GetMeshItem(originalMeshItemIndex);
        WardrobeManager.MeshItem newMeshItem = GetWardrobeManager().GetMeshItem(newMeshItemIndex);

        if(newMeshItem == null && slot == WardrobeManager.BodySlot.Hair)
        {
            // reverts back to not having hair even if we are replacing another head gear that covers hair
            return 0;
        }

        // A slot counts as an accessory when it is in the accessory group and the incoming item is
        // absent or not marked as a body part.
        bool isAccessory = WardrobeManager.BodySlotGroups.Accessories.Contains(slot) && (newMeshItem == null || !newMeshItem.BodyPart);
        if (isAccessory && accessoryOption == WardrobeManager.AccessoryOptions.None)
        {
            return 0;
        }
        if (isAccessory && newMeshItem == null && accessoryOption == WardrobeManager.AccessoryOptions.Copy)
        {
            return 0;
        }
        if (newMeshItem != null && newMeshItem.IsUsable(wardrobeType, sex, slot))
        {
            // A usable accessory is taken from the source only under Copy; otherwise the original
            // is tried.
            if (!isAccessory || accessoryOption == WardrobeManager.AccessoryOptions.Copy)
            {
                return newMeshItemIndex;
            }
        }
        if (originalMeshItem != null && originalMeshItem.IsUsable(wardrobeType, sex, slot))
        {
            return originalMeshItemIndex;
        }
        
        return 0;
    }

   
    /// <summary>
    /// Draws two random bodies, one from this wardrobe's seed, type, palette and overrides and one
    /// from the given source values, then resolves each slot between them. Skin and hair colours
    /// come from the source, and clothing colours from the palette at the given index when it
    /// exists. The result is returned without being assigned to m_BodyData.
    /// </summary>
    public BodyData GenerateBlendedBodyData(WardrobeManager.Sex sex, int randomSeed, int clothingColorPaletteIndex, WardrobeManager.WardrobeType wardrobeType, WardrobeManager.WardrobeType sourceWardrobeType, WardrobeManager.AccessoryOptions accessoryOptions, string sourceColorPaletteName, List<WardrobeManager.WardrobeItemOverride> sourceItemOverrides)
    {
        WardrobeManager.ColorPallet colorPallet = GetWardrobeManager().GetColorPalette(clothingColorPaletteIndex);   
        BodyData bodyData = CreateRandomBodyData(sex, m_RandomSeed, wardrobeType, DefaultColorPaletteName, m_ItemOverrides);
        BodyData sourceBodyData = CreateRandomBodyData(sex, randomSeed, sourceWardrobeType, sourceColorPaletteName, sourceItemOverrides);
        IEnumerable<WardrobeManager.BodySlot> slots = Enum.GetValues(typeof(WardrobeManager.BodySlot)).Cast<WardrobeManager.BodySlot>();
        // The mask from the first draw describes items that may be replaced, so it is rebuilt from
        // the resolved items only.
        bodyData.m_RestrictionMask = 0;
        foreach (WardrobeManager.BodySlot slot in slots)
        {
            int sourceIndex = (int)slot;    
            // Indexing the mesh array by (int)slot relies on the enum values running from 0 to
            // Length-1, matching how CreateRandomBodyData sized it.
            int newIndex = ResolveMeshItem(wardrobeType, sex, bodyData.m_MeshIDs[sourceIndex], sourceBodyData.m_MeshIDs[sourceIndex], slot, accessoryOptions);
            
            bodyData.m_MeshIDs[sourceIndex] =  newIndex;
            WardrobeManager.MeshItem item = GetWardrobeManager().GetMeshItem(newIndex);
            if(item != null)
            {
                bodyData.m_RestrictionMask |= item.m_RestrictionMask;
            }
        }
        IEnumerable<WardrobeManager.MaterialSlot> materialSlots = Enum.GetValues(typeof(WardrobeManager.MaterialSlot)).Cast<WardrobeManager.MaterialSlot>();

        WardrobeManager.MaterialSlot[] clothingSlots = {  WardrobeManager.MaterialSlot.ClothesLower, WardrobeManager.MaterialSlot.ClothesUpper };
        foreach (WardrobeManager.MaterialSlot mslot in materialSlots)
        {
            int materialIndex = (int)mslot;
            WardrobeManager.MaterialItem materialItem = GetWardrobeManager().GetMaterialItem(sourceBodyData.m_MaterialIDs[materialIndex]);
            // The source material is copied only when the slot is not a clothing slot and the
            // source item exists and is usable for this type and sex; in all other cases this
            // body's own material stays.
            bool materialUsable = clothingSlots.Contains(mslot) || materialItem == null || !materialItem.IsUsable(wardrobeType, sex, mslot);
            if (!materialUsable)
            {
                bodyData.m_MaterialIDs[materialIndex] = sourceBodyData.m_MaterialIDs[materialIndex];
            }

        }
        // Agent types take the user's colour as trim; other types keep the drawn trim.
        bodyData.m_TrimColor = GetAgentTrimColor(wardrobeType, bodyData.m_TrimColor);
        bodyData.m_SkinColor = sourceBodyData.m_SkinColor;
        bodyData.m_HairColor1 = sourceBodyData.m_HairColor1;
        bodyData.m_HairColor2 = sourceBodyData.m_HairColor2;

        // With no palette at that index, this body keeps its own randomly drawn clothing colours.
        if (colorPallet != null)
        {
            bodyData.m_UpperPrimaryColor = colorPallet.GetColor(0);
            bodyData.m_UpperSecondaryColor = colorPallet.GetColor(1);
            bodyData.m_LowerPrimaryColor = colorPallet.GetColor(2);
            bodyData.m_LowerSecondaryColor = colorPallet.GetColor(3);
        }

        return bodyData;
    }

    Color GetAgentTrimColor(WardrobeManager.WardrobeType wardrobeType, Color defaultColor)
    {
        // Returns the user colour only for agent wardrobe types when a current user exists and has
        // finished configuration; in every other case it returns the default.
        if( WardrobeManager.AgentWardrobeType(wardrobeType) && SaveGame.CurrentUser != null && SaveGame.CurrentUser.IsConfigurationComplete())
            return SaveGame.CurrentUser.UserConfiguration.UserColor;

        return defaultColor;
    }


    /// <summary>
    /// The materials here were created with new Material, so they must be destroyed explicitly.
    /// DebugOptions.Get is checked because the code allows it to return null during teardown.
    /// </summary>
    void OnDestroy()
    {
        StopAllCoroutines();

        if (DebugOptions.Get() != null)
        {
            DebugOptions.Get().OnBigHeadModeUpdated -= OnBigHeadModeUpdated;
        }
        DestroyMaterials();
    }

    private void ConfigureBodyBits(AIEntity aiEntity)
    {
        if (m_BodyData == null)
        {
            // Draws a body only when none was supplied; the trim then follows the agent rule in
            // GetAgentTrimColor.
            m_BodyData = CreateRandomBodyData(m_Sex, m_RandomSeed, m_WardrobeType, DefaultColorPaletteName, ItemOverrides);
            m_BodyData.m_TrimColor = GetAgentTrimColor(m_WardrobeType, m_BodyData.m_TrimColor);
        }

        // The rig's first skinned mesh renderer provides the bones that new skinned parts are
        // bound to.
        SkinnedMeshRenderer originalSkin = m_CurrentRigReference != null ? m_CurrentRigReference.GetComponentInChildren<SkinnedMeshRenderer>() : null;
        CreateBody(m_BodyData, originalSkin);
        m_Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        // The culling mode that ends up active is the configured one, after a brief switch to
        // AlwaysAnimate.
        m_Animator.cullingMode = m_AnimationCullingMode;

        if (aiEntity != null)
            aiEntity.Log("Done CreateBody ");
    }

    /// <summary>
    /// Once destroyed, VisualReference compares equal to null under Unity's overloaded ==, so later
    /// builds skip the destroy. Health gets the rig's shield node only when both exist.
    /// </summary>
    private void ConfigureShieldNode()
    {
        if (VisualReference != null)
        {
            Manager.Destroy(VisualReference.gameObject);
        }
        Health health = GetComponent<Health>();
        if (health != null && m_CurrentRigReference != null)
        {
            health.SetShieldNode(m_CurrentRigReference.m_ShieldNode);
        }
    }

    private void ConfigureRig(AIEntity aiEntity)
    {
        // The old container holds the previous rig and parts; if it was also the stealth root,
        // that reference is dropped before the destroy.
        if (m_BodyContainer != null)
        {
            if (m_StealthTransform == m_BodyContainer.transform)
            {
                m_StealthTransform = null;
            }
            Manager.Destroy(m_BodyContainer);
        }

        // The container sits at the object's origin with no rotation, so parts placed at its local
        // zero line up with the object.
        m_BodyContainer = new GameObject("BodyContainer");
        m_BodyContainer.transform.parent = this.transform;
        m_BodyContainer.transform.localPosition = Vector3.zero;
        m_BodyContainer.transform.localRotation = Quaternion.identity;

        if (m_StealthTransform == null)
        {
            m_StealthTransform = m_BodyContainer.transform;
        }

        SetRig(m_Sex);

        if (aiEntity != null)
            aiEntity.Log("Done SetRig ");
    }

    /// <summary>
    /// A wardrobe counts as built only once AssignBuildInstance has run, so this stays false while
    /// a build is in progress.
    /// </summary>
    public bool IsBuilt()
    {
        return m_WardrobeBuildInstance != 0;
    }

    /// <summary>
    /// Sets the engine random seed to randomSeed for the draws and writes back the previously read
    /// value at the end. Any draws the manager takes from UnityEngine.Random follow that seed, so
    /// reordering these calls would change the body a given seed yields.
    /// </summary>
    static public Wardrobe.BodyData CreateRandomBodyData(WardrobeManager.Sex sex, int randomSeed, WardrobeManager.WardrobeType wardrobeType, string colorPaletteName, List<WardrobeManager.WardrobeItemOverride> itemOverrides)
    {
        int oldRandomSeed = UnityEngine.Random.seed;
        UnityEngine.Random.seed = randomSeed;

        BodyData bodyData = new BodyData();

        bodyData.m_SkinColor = GetWardrobeManager().GetRandomSkinColor(wardrobeType);
        GetWardrobeManager().GetRandomHairColor(wardrobeType, out bodyData.m_HairColor1, out bodyData.m_HairColor2);
        // A null or empty palette name picks clothing colours by wardrobe type; otherwise the
        // named palette is used.
        if (string.IsNullOrEmpty(colorPaletteName))
        {
            GetWardrobeManager().GetClothesColors(wardrobeType, out bodyData.m_UpperPrimaryColor, out bodyData.m_UpperSecondaryColor,
            out bodyData.m_LowerPrimaryColor, out bodyData.m_LowerSecondaryColor, out bodyData.m_TrimColor);
        }
        else
        {
            GetWardrobeManager().GetClothesColors(colorPaletteName, out bodyData.m_UpperPrimaryColor, out bodyData.m_UpperSecondaryColor,
                out bodyData.m_LowerPrimaryColor, out bodyData.m_LowerSecondaryColor, out bodyData.m_TrimColor);
        }

        WardrobeManager.BodySlot[] bodySlots = (WardrobeManager.BodySlot[])Enum.GetValues(typeof(WardrobeManager.BodySlot));
        WardrobeManager.MaterialSlot[] materialSlots = (WardrobeManager.MaterialSlot[])Enum.GetValues(typeof(WardrobeManager.MaterialSlot));

        // The arrays are sized by the enum counts and indexed by each enum's integer value.
        bodyData.m_MeshIDs = new int[bodySlots.Length];
        bodyData.m_MaterialIDs = new int[materialSlots.Length];

        // Without a skin item, m_SkinMaterialID keeps its default of 0.
        WardrobeManager.MaterialItem item = GetWardrobeManager().GetRandomMaterialItem(wardrobeType, sex, WardrobeManager.MaterialSlot.Skin);
        if (item != null)
        {
            bodyData.m_SkinMaterialID = item.m_UID;
        }


        foreach (WardrobeManager.BodySlot slot in bodySlots)
        {
            WardrobeManager.MeshItem meshItem = GetWardrobeManager().GetRandomMeshItem(wardrobeType, sex, slot);
            if (meshItem != null)
            {
                // The mask collects restriction bits from drawn items only; the overrides below
                // replace IDs without changing the mask.
                bodyData.m_RestrictionMask |= meshItem.m_RestrictionMask;
                bodyData.m_MeshIDs[(int)slot] = meshItem.m_UID;
            }
        }
       
        // Overrides are applied in list order, so when two target the same slot the later one
        // wins.
        if (itemOverrides != null)
        {
            for (int i = 0; i < itemOverrides.Count; i++)
            {
                bodyData.m_MeshIDs[(int)itemOverrides[i].m_BodySlot] = itemOverrides[i].m_ID;
            }
        }

        foreach (WardrobeManager.MaterialSlot slot in materialSlots)
        {
            item = GetWardrobeManager().GetRandomMaterialItem(wardrobeType, sex, slot);
            // -1 marks a material slot with no item; GetMaterialItem is then asked for -1 in
            // CreateBody.
            bodyData.m_MaterialIDs[(int)slot] = -1;
            if (item != null)
            {
                bodyData.m_MaterialIDs[(int)slot] = item.m_UID;
            }
        }

        UnityEngine.Random.seed = oldRandomSeed;
        return bodyData;
    }

    private void UNetVersion()
    {
    }

    /// <summary>
    /// Each setter stores the value through SetSyncVar with its own dirty bit: 1 for type, 2 for
    /// sex and 4 for seed. These are the bits OnSerialize tests.
    /// </summary>
    public WardrobeManager.WardrobeType Networkm_WardrobeType
    {
        get
        {
            return m_WardrobeType;
        }

        [param: In]
		set
		{
			base.SetSyncVar<WardrobeManager.WardrobeType>(value, ref this.m_WardrobeType, 1u);
		}
    }

    public WardrobeManager.Sex Networkm_Sex
    {
        get
        {
            return m_Sex;
        }

        [param: In]
		set
		{
			base.SetSyncVar<WardrobeManager.Sex>(value, ref this.m_Sex, 2u);
		}
    }

    public int Networkm_RandomSeed
    {
        get
        {
            return this.m_RandomSeed;
        }

        [param: In]
		set
		{
			base.SetSyncVar<int>(value, ref this.m_RandomSeed, 4u);
		}
    }

    /// <summary>
    /// With forceAll, all three fields are written without a mask. Otherwise the dirty mask is
    /// written once, before the first dirty field, and the fields follow in bit order. For example,
    /// mask 2 writes packed 2 and then the sex as an int. With nothing dirty, the mask is still
    /// written and false is returned.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		if (forceAll)
		{
			writer.Write((int)this.m_WardrobeType);
			writer.Write((int)this.m_Sex);
			// Casting to uint keeps every bit, so -1 travels as 4294967295 and is read back as -1.
			writer.WritePackedUInt32((uint)this.m_RandomSeed);
			return true;
		}
		bool flag = false;
		if ((base.syncVarDirtyBits & 1u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			writer.Write((int)this.m_WardrobeType);
		}
		if ((base.syncVarDirtyBits & 2u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			writer.Write((int)this.m_Sex);
		}
		if ((base.syncVarDirtyBits & 4u) != 0u)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				flag = true;
			}
			writer.WritePackedUInt32((uint)this.m_RandomSeed);
		}
		if (!flag)
		{
			writer.WritePackedUInt32(base.syncVarDirtyBits);
		}
		return flag;
	}

	/// <summary>
	/// Must read in exactly the order OnSerialize writes. The fields are assigned directly rather
	/// than through the setters, so nothing here marks them dirty or rebuilds the body.
	/// </summary>
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		if (initialState)
		{
			this.m_WardrobeType = (WardrobeManager.WardrobeType)reader.ReadInt32();
			this.m_Sex = (WardrobeManager.Sex)reader.ReadInt32();
			this.m_RandomSeed = (int)reader.ReadPackedUInt32();
			return;
		}
		int num = (int)reader.ReadPackedUInt32();
		if ((num & 1) != 0)
		{
			this.m_WardrobeType = (WardrobeManager.WardrobeType)reader.ReadInt32();
		}
		if ((num & 2) != 0)
		{
			this.m_Sex = (WardrobeManager.Sex)reader.ReadInt32();
		}
		if ((num & 4) != 0)
		{
			this.m_RandomSeed = (int)reader.ReadPackedUInt32();
		}
	}

    /// <summary>
    /// Copying keeps SetColor calls on this body from changing the shared asset; the caller owns
    /// the copy and DestroyMaterials frees it.
    /// </summary>
    static Material NewMaterialInstance(Material material)
    {
        if (null == material)
        {
            // A null source material gives back a copy of the shared fallback material, so later
            // SetColor calls and DestroyMaterials act only on this body's copy.
            return new Material(AIWorld.Get().m_FallBackMaterial);
        }

        Material matInstance = new Material(material);
       
		return matInstance;
    }

    /// <summary>
    /// Creates a part in one of two ways. An attachment object is parented to the rig bone for the
    /// item's slot. A skinned mesh is placed under the body container and bound to the original
    /// skin's bones. It returns 1 only when a skinned part receives a Visibility component, which
    /// lets CreateBody give that component to the first such part only.
    /// </summary>
    int CreateBodyPart(int meshID, SkinnedMeshRenderer originalSkin, BodyData bData, bool _createVisibility)
    {
        WardrobeManager.MeshItem meshItem = GetWardrobeManager().GetMeshItem(meshID);
        if (meshItem == null)
        {
            // An unknown mesh ID logs and contributes nothing to the created-part count.
            Debug.LogError(Utils.fullname(transform) + " wardrobe failure to find meshItem " + meshID);
            return 0;
        }
        SkinnedMeshRenderer newSkin = null;
        if (meshItem.GetAttachmentObj(UseHeavyMeshes) != null)
        {
            Transform meshObj = (Transform)Instantiate(meshItem.GetAttachmentObj(UseHeavyMeshes), Vector3.zero, Quaternion.identity);
            Transform boneTransform = m_CurrentRigReference.m_Bones[(int)meshItem.m_Slot];
            // Without a bone for the slot, the attachment stays unparented at the world origin.
            if(boneTransform != null)
            {
                meshObj.parent = boneTransform;
                meshObj.position = boneTransform.position;
                meshObj.rotation = boneTransform.rotation;
            }
            meshObj.transform.gameObject.layer = LayerMaskSafe.NameToLayer("Characters");
        }
        else if (meshItem.GetSkinnedMesh(UseHeavyMeshes) != null)
        {
            newSkin = (SkinnedMeshRenderer)Instantiate(meshItem.GetSkinnedMesh(UseHeavyMeshes));
            newSkin.transform.parent = m_BodyContainer.transform;
            newSkin.transform.localPosition = Vector3.zero;
            newSkin.transform.localRotation = Quaternion.identity;
            ReassignBones(originalSkin, newSkin);
            newSkin.transform.gameObject.layer = LayerMaskSafe.NameToLayer("Characters");

            // Reading Renderer.materials yields per-renderer copies, so they are destroyed once
            // replaced. Names containing "Skin_" get the body's skin material and all others get
            // the slot's material. Skin-slot meshes keep their own materials.
            if (meshItem.m_MaterialSlot != WardrobeManager.MaterialSlot.Skin)
            {
                Material[] mats = newSkin.materials;
                Material[] newMats = new Material[mats.Length];

                for (int i = 0; i < newMats.Length; i++)
                {
                    if (mats[i].name.Contains("Skin_"))
                    {
                        newMats[i] = m_SkinMaterial;
                    }
                    else
                    {
                        newMats[i] = m_Materials[(int)meshItem.m_MaterialSlot];
                    }
                }

                foreach(Material mat in mats)
                {
                    Destroy(mat);
                }

                newSkin.materials = newMats;
            }
            if (newSkin != null)
            {
                Cloth cloth = newSkin.GetComponent<Cloth>();
                if (cloth != null)
                {
                    // Every capsule collider under this object whose name contains
                    // "ClothCollider", inactive ones included, is handed to the cloth.
                    List<CapsuleCollider> colliders = new List<CapsuleCollider>();
                    foreach (CapsuleCollider col in transform.GetComponentsInChildren<CapsuleCollider>(true))
                    {
                        if (col.name.Contains("ClothCollider"))
                        {
                            colliders.Add(col);
                        }
                    }
                    cloth.capsuleColliders = colliders.ToArray();
                }

                Cloth[] nc = newSkin.GetComponentsInChildren<Cloth>();

                foreach (Cloth cl in nc)
                {
                    // Cloth stays off until BuildBodyRoutine turns it on after its closing delay.
                    cl.enabled = false;
                }
              
                if (_createVisibility)
                {
                    newSkin.gameObject.NotifyAddComponent<Visibility>(false, true);
                    return 1;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Rebinds skin2 to skin1's bones by name; skin2 bones with no same-named bone in skin1 end up
    /// null. Names in skin1 must be unique, because Dictionary.Add throws on a repeat. With a null
    /// skin1, skin2 keeps its own bones.
    /// </summary>
    void ReassignBones(SkinnedMeshRenderer skin1, SkinnedMeshRenderer skin2)
    {
        Transform[] newBones = new Transform[skin2.bones.Length];
        if (skin1 == null || skin1.bones == null)
        {
            Debug.LogError(Utils.fullname(transform) + " has null bones in ReassignBones");
            return;
        }
        Transform[] bones1 = skin1.bones;
        Transform[] bones2 = skin2.bones;

        Dictionary<string, int> map = new Dictionary<string, int>();
        for (int i = 0; i < bones1.Length; i++)
        {
            map.Add(bones1[i].name, i);
        }

        for (int i = 0; i < bones2.Length; i++)
        {
            int index;
            if (map.TryGetValue(bones2[i].name, out index))
            {
                newBones[i] = bones1[index];
            }
        }
        bool rootFound = false;
        for (int j = 0; j < bones1.Length; j++)
        {
            if (bones1[j].name == skin2.rootBone.name)
            {
                skin2.rootBone = bones1[j];
                rootFound = true;
                break;
            }
        }
        // If no bone in skin1 matches skin2's root name, skin1's root is used.
        if (!rootFound)
        {
            skin2.rootBone = skin1.rootBone;
        }
        skin2.bones = newBones;
    }

    /// <summary>
    /// Line, trail-type and particle renderers are skipped; every other renderer under the stealth
    /// root swaps all its materials for m through its MaterialSwapper.
    /// </summary>
    public void ReplaceWithTempMaterial(Material m)
    {
        Renderer[] renderers = GetTempMaterialParentTransform().GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] is LineRenderer || renderers[i] is ParticleSystemRenderer || renderers[i] is ParticleRenderer)
            {
                continue;
            }
            MaterialSwapper swapper = MaterialSwapper.GetMaterialSwapper(renderers[i].transform);
            swapper.SwapAllMaterials(m);
        }
    }

    private Transform GetTempMaterialParentTransform()
    {
        Transform parentTransform = m_StealthTransform;
        if (parentTransform == null)
        {
            parentTransform = transform;
        }
        return parentTransform;
    }


    /// <summary>
    /// Unlike the swap, this reverts every renderer, including the kinds the swap skips.
    /// </summary>
    public void RevertMaterials()
    {
        Renderer[] renderers = GetTempMaterialParentTransform().GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            MaterialSwapper swapper = MaterialSwapper.GetMaterialSwapper(renderer.transform);
            swapper.RevertMaterials();
        }
    }

    public List<WardrobeManager.WardrobeItemOverride> ItemOverrides
    {
        get { return m_ItemOverrides; }
    }

    /// <summary>
    /// Stores the caller's list itself, so later changes to that list show up here.
    /// </summary>
    public void SetOverrides(List<WardrobeManager.WardrobeItemOverride> overrides)
    {
        m_ItemOverrides = overrides;
    }

    /// <summary>
    /// Incoming entries win per slot, and within the incoming list the first entry for a slot wins.
    /// For example, existing {Hair:5, Head:7} plus incoming {Hair:9} gives {Hair:9, Head:7}. The
    /// result is a new list, so references taken earlier from ItemOverrides stop tracking it.
    /// </summary>
    public void AddOverrides(List<WardrobeManager.WardrobeItemOverride> overrides)
    {
        m_ItemOverrides.RemoveAll(x => overrides.FindAll(y => x.m_BodySlot == y.m_BodySlot).Count != 0);
        m_ItemOverrides = overrides.Concat(m_ItemOverrides).GroupBy(x => x.m_BodySlot).Select(y => y.First()).ToList();
        
    }

    public Transform GetBodySlotBone(WardrobeManager.BodySlot slot)
    {
        int index = (int)slot;
        // Returns null before a rig exists or when the slot index falls beyond the rig's bone
        // array.
        if (m_CurrentRigReference == null || m_CurrentRigReference.m_Bones.Length <= index)
            return null;

        return m_CurrentRigReference.m_Bones[index];
    }

    public Vector3 GetBodySlotPos(WardrobeManager.BodySlot slot)
    {
        // Falls back to the object's own position when the slot has no bone.
        Transform bodySlotBone = GetBodySlotBone(slot);
        if (bodySlotBone != null)
        {
            return bodySlotBone.position;
        }

        return transform.position;
    }

    public Transform GetMiniMechNode()
    {
        if(m_CurrentRigReference == null)
        {
            return null;
        }
        return m_CurrentRigReference.m_MiniMechNode;
    }

    public Transform GetWeaponNodeLeft()
    {
        if (m_CurrentRigReference == null)
        {
            return null;
        }
        return m_CurrentRigReference.m_WeaponNodeLeft;
    }

    public Transform GetWeaponNodeRight()
    {
        if (m_CurrentRigReference == null)
        {
            return null;
        }
        return m_CurrentRigReference.m_WeaponNodeRight;
    }

    public Transform GetShieldNode()
    {
        if(m_CurrentRigReference == null)
        {
            return null;
        }
        return m_CurrentRigReference.m_ShieldNode;
    }

    /// <summary>
    /// Looks first at the rig's aim IK field, then at a component on the rig, then at one on this
    /// object; returns null when there is no rig.
    /// </summary>
    public GunAimIK GetAimIK()
    {
        if (m_CurrentRigReference != null)
        {
            if (m_CurrentRigReference.m_AimIK == null)
            {
                GunAimIK aimIK = m_CurrentRigReference.GetComponent<GunAimIK>();
                if (aimIK != null)
                    return aimIK;
                else
                    return GetComponent<GunAimIK>();
            }
            else
            {
                return m_CurrentRigReference.m_AimIK;
            }
        }
        else
        {
            return null;
        }
    }

    public Transform[] GetTorchNodes()
    {
        if(m_CurrentRigReference != null)
        {
            return m_CurrentRigReference.m_TorchNodes;
        }
        return null;
    }

    public Transform GetAssassinSwordNode()
    {
        if (m_CurrentRigReference != null)
        {
            return m_CurrentRigReference.m_AssassinSwordNode;
        }
        return null;
    }

    public Color XrayColor
    {
        get { return m_XrayColor; }
    }

    /// <summary>
    /// The first matching case wins: resistance or hijacked gives cyan, an enemy of the resistance
    /// gives red, a scanned VIP gives the VIP colour, and anything else gives white at 0.5 alpha.
    /// The first three keep the current alpha. The VIP case needs an AIEntity on this object.
    /// </summary>
    public void UpdateXrayColor()
    {
        UID uid = GetComponent<UID>();
        if (uid == null)
            return;

        GroupID ourGroup = uid.m_Group;

        if (ourGroup == GroupID.Resistance || uid.m_IsHijacked)
        {
            SetXrayColor(Color.cyan);
        }
        else if (FactionManager.Get().IsEnemy(ourGroup, GroupID.Resistance))
        {
            SetXrayColor(Color.red);
        }
        else if(VIP.IsVIP(transform) && GetComponent<AIEntity>().HasBeenScanned)
        {
            SetXrayColor(SrColors.VIP);
        }
        else
        {
            SetXrayColor(Color.white);
            SetXrayAlpha(0.5f);
        }
    }

    /// <summary>
    /// Unless setAlpha is true, the current alpha is kept. For example, with alpha 0.5,
    /// SetXrayColor(Color.red) stores red at 0.5.
    /// </summary>
    public void SetXrayColor(Color color, bool setAlpha = false)
    {
        if (!setAlpha)
        {
            color.a = m_XrayColor.a;
        }
        m_XrayColor = color;
        Xray.SetAllXrayColor(gameObject, color, false);
    }

    public void SetXrayAlpha(float alpha)
    {
        Color newColor = m_XrayColor;
        newColor.a = alpha;
        SetXrayColor(newColor, true);
        if(DebugOptions.ms_DebugEnabled)
            DEBUG_text.SetText(transform, "XRAY: " + alpha, true);
    }

    internal WardrobeManager.Sex GetGender()
    {
        return m_Sex;
    }

    public bool IsBackerOutfit()
    {
        return WardrobeManager.WardrobeTypeGroups.BackerAgents.Contains(m_WardrobeType);
    }

    /// <summary>
    /// Shared by all wardrobes and starting at 1, so 0 never becomes a build id.
    /// </summary>
    static protected int m_NextWardrobeConfigurationId = 1;
    /// <summary>
    /// When neither rig resolves, an existing child RigReference is used and nothing is created.
    /// Otherwise any current rig is destroyed and the rig for the sex is instantiated under the
    /// container; any sex other than Male takes the female rig.
    /// </summary>
    private void SetRig(WardrobeManager.Sex sex)
    {
        this.Networkm_Sex = sex;
        if (MaleRig == null && FemaleRig == null)
        {
            m_CurrentRigReference = GetComponentInChildren<RigReference>();
        }
        else
        {
            if (m_CurrentRigReference != null)
            {
                Manager.Destroy(m_CurrentRigReference.gameObject);
                m_CurrentRigReference = null;
            }
            if (m_Sex == WardrobeManager.Sex.Male)
            {
                m_CurrentRigReference = (RigReference)Instantiate(MaleRig);
            }
            else
            {
                m_CurrentRigReference = (RigReference)Instantiate(FemaleRig);
            }
            m_CurrentRigReference.transform.parent = m_BodyContainer.transform;
            m_CurrentRigReference.transform.localPosition = Vector3.zero;
            m_CurrentRigReference.transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Captures the Animator's non-default parameter values before the controller is swapped and
    /// reapplies them by name hash after Rebind. Zero and false values are not carried over.
    /// Without a controller nothing is captured, but Rebind still runs against the new avatar.
    /// </summary>
    private void ConfigureAnimator()
    {
        Avatar avatar = GetAvatar();
        if (avatar != null)
        {
            m_Animator.avatar = avatar;
        }

        RuntimeAnimatorController controller = GetController();
        Dictionary<int, bool> boolParams = new Dictionary<int, bool>();
        List<int> triggers = new List<int>();
        Dictionary<int, float> floatParams = new Dictionary<int, float>();
        Dictionary<int, int> intParams = new Dictionary<int, int>();

        if (controller != null)
        {
            CopyParams(floatParams, intParams, boolParams, triggers);
            m_Animator.runtimeAnimatorController = controller;

        }
        m_Animator.Rebind();
        SetParams(floatParams, intParams, boolParams, triggers);
        
    }

    /// <summary>
    /// Applies floats, then ints, then bools, then triggers.
    /// </summary>
    private void SetParams( Dictionary<int, float> _floatParams,Dictionary<int, int> _intParams,Dictionary<int, bool> _boolParams,List<int> _triggers)
    {
        foreach (var floatVal in _floatParams)
        {
            m_Animator.SetFloat(floatVal.Key, floatVal.Value);
        }
        foreach (var intVal in _intParams)
        {
            m_Animator.SetInteger(intVal.Key, intVal.Value);
        }
        foreach (var boolParam in _boolParams)
        {
            m_Animator.SetBool(boolParam.Key, boolParam.Value);
        }
        foreach (var trigger in _triggers)
        {
            m_Animator.SetTrigger(trigger);
        }

    }

    /// <summary>
    /// Records only non-zero floats and ints, true bools, and triggers whose value reads as set
    /// through GetBool.
    /// </summary>
    private void CopyParams( Dictionary<int, float> _floatParams, Dictionary<int, int> _intParams, Dictionary<int, bool> _boolParams, List<int> _triggers)
    {

        foreach (var param in m_Animator.parameters)
        {
            if (param.type == AnimatorControllerParameterType.Float)
            {
                float val = m_Animator.GetFloat(param.nameHash);
                if (val != 0.0f)
                {
                    _floatParams.Add(param.nameHash, m_Animator.GetFloat(param.nameHash));
                }
            }
            if (param.type == AnimatorControllerParameterType.Int)
            {
                int val = m_Animator.GetInteger(param.nameHash);
                if (val != 0)
                {
                    _intParams.Add(param.nameHash, m_Animator.GetInteger(param.nameHash));
                }
            }
            if (param.type == AnimatorControllerParameterType.Bool)
            {
                bool val = m_Animator.GetBool(param.nameHash);
                if (val)
                {
                    _boolParams.Add(param.nameHash, m_Animator.GetBool(param.nameHash));
                }
            }
            if (param.type == AnimatorControllerParameterType.Trigger &&
                m_Animator.GetBool(param.nameHash))
            {
                _triggers.Add(param.nameHash);
            }
        }
    }

    private Avatar GetAvatar()
    {
        // Any sex other than Male, Both included, resolves to the female avatar and controller.
        return m_Sex != WardrobeManager.Sex.Male ? FemaleAvatar : MaleAvatar;
    }

    private RuntimeAnimatorController GetController()
    {
        return m_Sex != WardrobeManager.Sex.Male ? FemaleController : MaleController;
    }

    /// <summary>
    /// _Color1 always carries skin. _Color2 and _Color3 carry hair or clothing colours depending on
    /// the item's colour slot, and _Color4 carries trim; the skin material gets skin, hair and
    /// trim. Parts are then created for every slot whose ID is positive and whose restriction bit
    /// is clear.
    /// </summary>
    private void CreateBody(BodyData bData, SkinnedMeshRenderer originalSkinedMesh)
    {
        m_SkinColor = bData.m_SkinColor;
        m_HairColor1 = bData.m_HairColor1;
        m_HairColor2 = bData.m_HairColor2;
        m_UpperPrimaryColor = bData.m_UpperPrimaryColor;
        m_UpperSecondaryColor = bData.m_UpperSecondaryColor;
        m_LowerPrimaryColor = bData.m_LowerPrimaryColor;
        m_LowerSecondaryColor = bData.m_LowerSecondaryColor;
        m_TrimColor = bData.m_TrimColor;

        // The previous build's copies are freed before new ones replace them.
        DestroyMaterials();

        m_Materials = new Material[bData.m_MaterialIDs.Length];
        int i;
        for (i = 0; i < bData.m_MaterialIDs.Length; i++)
        {
            WardrobeManager.MaterialItem item = GetWardrobeManager().GetMaterialItem(bData.m_MaterialIDs[i]);
            m_Materials[i] = null;
            if (item != null)
            {
                m_Materials[i] = NewMaterialInstance(item.m_Material);
                m_Materials[i].SetColor("_Color1", m_SkinColor);
                // Colour slots outside head, hair and the two clothing slots get only skin and
                // trim.
                switch (item.m_ColorSlot)
                {
                case WardrobeManager.MaterialSlot.Head:
                case WardrobeManager.MaterialSlot.Hair:
                    m_Materials[i].SetColor("_Color2", m_HairColor1);
                    m_Materials[i].SetColor("_Color3", m_HairColor2);
                    break;
                case WardrobeManager.MaterialSlot.ClothesUpper:
                    m_Materials[i].SetColor("_Color2", m_UpperPrimaryColor);
                    m_Materials[i].SetColor("_Color3", m_UpperSecondaryColor);
                    break;
                case WardrobeManager.MaterialSlot.ClothesLower:
                    m_Materials[i].SetColor("_Color2", m_LowerPrimaryColor);
                    m_Materials[i].SetColor("_Color3", m_LowerSecondaryColor);
                        break;
                }

                m_Materials[i].SetColor("_Color4", m_TrimColor);
            }
        }

        WardrobeManager.MaterialItem skinItem = GetWardrobeManager().GetMaterialItem(bData.m_SkinMaterialID);
        m_SkinMaterial = NewMaterialInstance(skinItem.m_Material);
        m_SkinMaterial.SetColor("_Color1", m_SkinColor);
        m_SkinMaterial.SetColor("_Color2", m_HairColor1);
        m_SkinMaterial.SetColor("_Color3", m_HairColor2);
        m_SkinMaterial.SetColor("_Color4", m_TrimColor);

        UpdateXrayColor();

        int numCreatedBodyParts = 0; 
        for (i = 0; i < bData.m_MeshIDs.Length; i++)
        {
            // Bit i of the mask matches body slot index i. For example, mask 4 (binary 100) skips
            // slot 2.
            if ((bData.m_RestrictionMask & (1 << i)) == 0 && bData.m_MeshIDs[i] > 0)
            {
                // Only the first call to return 1 sees true; after that the count is non-zero and
                // later parts get no Visibility.
                numCreatedBodyParts += CreateBodyPart(bData.m_MeshIDs[i], originalSkinedMesh, bData, numCreatedBodyParts == 0);
            }
        }
        if (!m_KeepOriginalSkinnedMesh && originalSkinedMesh != null && originalSkinedMesh.gameObject != null)
        {
            // Deactivating first hides the original mesh at once, whatever timing the destroy call
            // uses.
            originalSkinedMesh.gameObject.SetActive(false);
            Manager.Destroy(originalSkinedMesh.gameObject);
        }
    }

    /// <summary>
    /// Acts only on a real change. It updates _Color4 on every slot material and the stored body
    /// data, then takes a new build id so WardrobeInstanceChanged listeners see the change.
    /// </summary>
    public void SetTrimColor(Color trimColor)
    {
        if (m_TrimColor != trimColor)
        {
            m_TrimColor = trimColor;
            if(m_Materials != null)
            {
                foreach (Material material in m_Materials)
                {
                    if (material != null)
                    {
                        material.SetColor("_Color4", m_TrimColor);
                    }
                }
            }
            if(m_BodyData != null)
            {
                m_BodyData.m_TrimColor = trimColor;
            }
            AssignBuildInstance();
        }
    }

    private void DestroyMaterials()
    {
        if (m_Materials != null)
        {
            foreach (Material material in m_Materials)
            {
                Destroy(material);
            }
            m_Materials = null;
        }
        if (m_SkinMaterial)
        {
            Destroy(m_SkinMaterial);
            m_SkinMaterial = null;
        }
    }

    /// <summary>
    /// Plain record of one body: mesh and material IDs indexed by the slot enums, the colours, a
    /// restriction mask with one bit per body slot, and the skin material ID.
    /// </summary>
    public class BodyData
    {
        public int[] m_MeshIDs;
        public int[] m_MaterialIDs;
        public Color m_SkinColor;
        public Color m_HairColor1;
        public Color m_HairColor2;
        public Color m_UpperPrimaryColor;
        public Color m_UpperSecondaryColor;
        public Color m_LowerPrimaryColor;
        public Color m_LowerSecondaryColor;
        public Color m_TrimColor;
        public int m_RestrictionMask;
        public int m_SkinMaterialID;

        public string ToString()
        {
            string retVal = "MeshIDs: ";
            for (int i = 0; i < m_MeshIDs.Length; i++)
            {
                retVal += m_MeshIDs[i] + ", ";
            }

            retVal += "\nMaterialIDs: ";
            for (int i = 0; i < m_MaterialIDs.Length; i++)
            {
                retVal += m_MaterialIDs[i] + ", ";
            }

            retVal += "\nSkinColor: " + m_SkinColor +
                        "\nHairColors: " + m_HairColor1 + ", " + m_HairColor2 +
                        "\nClothes Colors: " + m_UpperPrimaryColor + ", " + m_UpperSecondaryColor + ", " + m_LowerPrimaryColor + ", " +
                        m_LowerSecondaryColor + ", " + m_TrimColor +
                        "\nRestrictionMask: " + m_RestrictionMask + "\n";
            retVal += "\nm_SkinMaterialID: " + m_SkinMaterialID;
            return retVal;
        }

        /// <summary>
        /// MemberwiseClone copies the colours, which are structs, and the ints; the two arrays are
        /// cloned separately so the copy shares no arrays with the original.
        /// </summary>
        public BodyData Copy()
        {
            BodyData retVal = (BodyData)MemberwiseClone();
            retVal.m_MeshIDs = (int[])m_MeshIDs.Clone();
            retVal.m_MaterialIDs = (int[])m_MaterialIDs.Clone();
            return retVal;
        }

        /// <summary>
        /// Value comparison over every field, which SetBodyData uses to decide whether to rebuild.
        /// Two records with equal arrays but different instances compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            BodyData o = obj as BodyData;
            if (o == null)
                return false;

            return ((m_MeshIDs.SequenceEqual(o.m_MeshIDs)) &&
                    (m_MaterialIDs.SequenceEqual(o.m_MaterialIDs)) &&
                    (m_SkinColor.Equals(o.m_SkinColor)) &&
                    (m_HairColor1.Equals(o.m_HairColor1)) &&
                    (m_HairColor2.Equals(o.m_HairColor2)) &&
                    (m_UpperPrimaryColor.Equals(o.m_UpperPrimaryColor)) &&
                    (m_UpperSecondaryColor.Equals(o.m_UpperSecondaryColor)) &&
                    (m_LowerPrimaryColor.Equals(o.m_LowerPrimaryColor)) &&
                    (m_LowerSecondaryColor.Equals(o.m_LowerSecondaryColor)) &&
                    (m_TrimColor.Equals(o.m_TrimColor)) &&
                    (m_RestrictionMask == o.m_RestrictionMask) &&
                    (m_SkinMaterialID == o.m_SkinMaterialID));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
