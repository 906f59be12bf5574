/*
 * Renders a character model off-screen into a temporary render texture for UI previews. Each
 * Preview call destroys the previous model, clones a component-stripped template cached per
 * prefab, copies wardrobe data onto it and starts a coroutine that waits for the wardrobe to
 * finish building before it positions the camera, gathers renderers and sets m_DisplayingModel.
 * While that flag is set, Update calls DoRender every frame, which turns on the renderers, the
 * camera and the preview lighting for one render and then restores them, so the model stays hidden
 * from other cameras. PreviewWeapon attaches a weapon only after a wardrobe preview has set
 * m_Wardrobe. OnEnable takes a texture from the pool and OnDisable gives it back and destroys the
 * camera assembly and model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModelPreviewManager : MonoBehaviour
{
    /// <summary>
    /// Swapped into the scene's ambient light only while DoRender renders.
    /// </summary>
    [Tooltip("Ambient light to use when rendering preview.")]
    public Color m_AmbientColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
	[Tooltip("Joint where the model is created.")]
	public Transform m_ModelJoint;
    [Tooltip("Prefab for camera assembly, the actual camera can exist anywhere within this transform or it's children.")]
    public Transform m_CameraAssemblyTemplate;

    [Tooltip("Default location for camera assembly if no tracking joint specified")]
    public Transform m_DefaultCameraPosition;

	/// <summary>
	/// Temporary textures and the Texture2D from CreateCompatibleTexture2D use these sizes,
	/// truncated to whole pixels.
	/// </summary>
	[Tooltip("Output texture dimensions")]
	public Vector2 m_TextureDimensions = new Vector2(1024, 1024);

	[Tooltip("Output texture depth")]
	public int m_TextureDepth = 24; // must be zero (none), 16, or 24?

	[Tooltip("Output texture depth, should be ARGB32 for use with copy pixels (portraits)")]
	public RenderTextureFormat m_TextureFormat = RenderTextureFormat.DefaultHDR;

	[Tooltip("Base model template.")]
	public Transform m_DefaultPreviewModelTemplate;

	// local stuff for handling some features

    [Tooltip("List of tracking joints to track camera assembly to in order of priority. Leaving this empty means leave the camera at the \"Default Camera Position\".")]
    public WardrobeManager.BodySlot[] m_TrackingJoints = new WardrobeManager.BodySlot[0];

	[Tooltip("Defines the skybox material to use if camera's clear flags are set to skybox")]
	public Material m_Skybox;

	public RenderTexture m_PreviewRenderTexture;

	/// <summary>
	/// The current cloned model; every Preview call replaces it, and it is destroyed on disable.
	/// </summary>
	protected Transform m_PreviewModel;
	protected Wardrobe m_PreviewWardrobe;

	/// <summary>
	/// Set true only by WaitForLoadCoroutine once the wardrobe is built; Update's rendering and
	/// both readiness queries depend on it.
	/// </summary>
	protected bool m_DisplayingModel;

	protected Camera m_Camera;
	protected Transform m_CameraAssembly;
	/// <summary>
	/// -1 means no weapon, the same value PreviewWeapon takes to remove one.
	/// </summary>
	protected int m_WeaponId = -1;
	protected Weapon m_Weapon;
	protected Transform m_ModelPreviewTemplatesParent;
	// prefab with the components necissary for a preview model
	private static readonly Dictionary<int, Transform> ModelPreviewTemplates = new Dictionary<int, Transform>();

	protected Coroutine m_SwitchWeaponRoutine;
	protected Coroutine m_WaitForWardobeRoutine;

	/// <summary>
	/// The component types a preview template keeps; PreparePreviewTemplate removes every other
	/// type.
	/// </summary>
	protected System.Type[] m_RequiredComponents = new System.Type[]
	{
		typeof (Transform), // Very required
		typeof (Animator),
		typeof (CharacterController),
		typeof (Wardrobe), // Fairly only necissary to preload customized rendering
		typeof (UnityEngine.Networking.NetworkIdentity),
		typeof (Effects),
		typeof (RigReference),
		typeof (SkinnedMeshRenderer)
	};

	/// <summary>
	/// Renderers under this object, gathered after each load and weapon change and kept disabled
	/// except during DoRender.
	/// </summary>
	protected List<Renderer> m_Renderers;

	// model template manager
	public Transform ModelPreviewTemplatesParent
	{
		get
		{
			if (m_ModelPreviewTemplatesParent == null)
			{
				// Created lazily under this object, so destroying the manager also destroys the
				// cached templates. The static dictionary keeps its references, and a destroyed
				// template is made again on its next use.
				m_ModelPreviewTemplatesParent = new GameObject("ModelPreviewTemplates").transform;
				m_ModelPreviewTemplatesParent.SetParent(transform);
			}

			return m_ModelPreviewTemplatesParent;
		}
	}

	/// <summary>
	/// Runs once per cached template, so every preview made from it starts without the removed
	/// components.
	/// </summary>
	private void PreparePreviewTemplate(Transform previewModel)
	{
		// strip components not required for previewing
		previewModel.gameObject.RemoveOtherComponents(m_RequiredComponents);

        // Added after the strip, so the strip does not remove it.
        previewModel.gameObject.AddComponent<AnimEventReceiver>();
	}

	public bool IsModelVisible
	{
		get { return m_DisplayingModel; }
	}

	/// <summary>
	/// The texture OnEnable gave the camera; OnDisable releases it through this property.
	/// </summary>
	public RenderTexture RenderTexture
	{
		get { return ModelPreviewCamera.targetTexture; }
	}

    public Transform CameraAssembly
    {
        get
        {
            // Created lazily, and again after OnDisable destroys it; m_Camera is cleared so
            // ModelPreviewCamera searches the new assembly.
            if (m_CameraAssembly == null)
            {
                m_Camera = null; // we are going to need to find a new one.
                m_CameraAssembly = Instantiate(m_CameraAssemblyTemplate);
                if (m_DefaultCameraPosition != null)
                    m_CameraAssembly.SetParent(m_DefaultCameraPosition, false);
                else
                    m_CameraAssembly.SetParent(transform, false);
            }

            return m_CameraAssembly;
        }
    }

    /// <summary>
    /// The wardrobe being previewed: the instance or prefab passed in, or null for clone and
    /// cloneable previews.
    /// </summary>
    protected Wardrobe m_Wardrobe;
   
	public Camera ModelPreviewCamera
	{
		get
		{
			// Cached after the first search, which also looks at inactive children.
			if (m_Camera != null)
				return m_Camera;

            return m_Camera = CameraAssembly.gameObject.GetComponentInChildren<Camera>(true); // will raise exception if camera not instantiated.
		}
	}

	public Transform ModelJoint
	{
		get { return m_ModelJoint; }
	}

	public bool ReadyToRender()
	{
		return m_DisplayingModel;
	}
    
    /// <summary>
    /// Only one wait runs at a time, so a new preview cancels the wait for the one before it.
    /// </summary>
    private void WaitOnWardrobe(Wardrobe wardrobe)
    {
        StopWaitOnWardrobeRoutine();
        m_WaitForWardobeRoutine = StartCoroutine(WaitForLoadCoroutine(wardrobe));
    }
    
    private void StopWaitOnWardrobeRoutine()
    {
        if (m_WaitForWardobeRoutine != null)
        {
            StopCoroutine(m_WaitForWardobeRoutine);
            m_WaitForWardobeRoutine = null;
        }
    }
    
    /// <summary>
    /// Rendering stays off while the model builds; once it is built the camera is placed, the
    /// renderers are gathered and hidden, and the flag is set so Update starts rendering.
    /// </summary>
    private IEnumerator WaitForLoadCoroutine(Wardrobe wardrobe)
    {
		// disable rendering when model is being changed.
		m_DisplayingModel = false;
		yield return this.WaitForBool(wardrobe.IsBuilt, true);

		// wardrobe is isn't full functionality until animator is fully solidified.
		// Really should build queue instead of just waiting here.
        
        // hack to get around wardrobe head turning animation behaviour
		wardrobe.Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		wardrobe.Animator.updateMode = AnimatorUpdateMode.UnscaledTime;

		PositionCamera(wardrobe);
		m_DisplayingModel = true;
		// Puts the whole model on layer 0.
		m_PreviewModel.gameObject.SetLayerRecursively(0);
		m_Renderers = GetComponentsInChildren<Renderer>(true).ToList();
		SetVisible(false);
    }
    
	private void SetVisible(bool visible)
	{
		foreach (Renderer renderer in m_Renderers)
		{
			renderer.enabled = visible;
		}
	}
    
    /// <summary>
    /// Blends the body data from the given wardrobe and the cloneable data, builds a model from the
    /// compatible config with the wardrobe's sex and seed, then rebuilds its body from the blended
    /// data; m_Wardrobe is cleared, so PreviewWeapon does nothing afterwards.
    /// </summary>
    public void PreviewClone(Wardrobe wardrobe,
        WardrobeManager.WardrobeType wardrobeType,
        CloneableData cloneableData,
        int clothingPalette,
        WardrobeManager.AccessoryOptions accessoryOptions) // from current build.
    {
        m_Wardrobe = null;
		Wardrobe.BodyData blendedBodyData = wardrobe.GenerateBlendedBodyData(cloneableData.Sex,
            cloneableData.RandomSeed, clothingPalette, wardrobeType, cloneableData.WardrobeType,
            accessoryOptions,
            cloneableData.WardrobeConfigurationData.m_DefaultColorPaletteName,
            cloneableData.WardrobeConfigurationData.ItemOverrides);

        // The config is chosen by the requested wardrobe type and the source wardrobe's sex.
        WardrobeConfigData wardrobeConfig = Manager.GetWardrobeManager().WardrobeTypeConfigMap.GetCompatibleWardrobeConfig(wardrobeType, wardrobe.m_Sex);

		Wardrobe newWardrobe = CreatePreviewModel(wardrobeConfig, wardrobeType, wardrobe.m_Sex, wardrobe.RandomSeed);
        newWardrobe.Networkm_WardrobeType = wardrobeType;

		// needs to "reconstruct" body, first storing useful stuff somewhere, ideally constructs could be combined but they aren't.
		// rebuild the rest of the body!
		newWardrobe.RebuildBodyFromData(blendedBodyData, cloneableData.Sex, newWardrobe.m_WardrobeType);

        // start the monitor to wait until its done building.
        WaitOnWardrobe(newWardrobe);
    }

    /// <summary>
    /// Ignored unless a wardrobe instance or prefab preview set m_Wardrobe; a new call cancels any
    /// switch that is still running.
    /// </summary>
    public void PreviewWeapon(int weaponId, bool small = false)
    {
        if (m_Wardrobe != null)
        {
            StopWeaponSwitchRoutine();
            m_SwitchWeaponRoutine = StartCoroutine(SwitchWeaponRoutine(weaponId, small));
        }
    }

    /// <summary>
    /// Passing -1 removes the current weapon; any other id swaps to that weapon once the model is
    /// built.
    /// </summary>
    private IEnumerator SwitchWeaponRoutine(int weaponId, bool small)
    {
        Animator animator = Animator;
        if (animator == null)
        {
            yield break;
        }

        // An existing weapon is always destroyed, but the put-away animation plays only when
        // removing, not when swapping.
        if (m_Weapon != null)
        {
            // unanimate without making nudes.
            if (weaponId == -1)
            {
                Weapons.AnimateWeaponAway(m_Weapon.GetClass(), animator, false);
            }
            DestroyWeaponModel();
            // The old weapon's renderers leave the list, so DoRender no longer toggles them.
            m_Renderers = GetComponentsInChildren<Renderer>(true).ToList();
        }

        if (weaponId != -1)
        {
            // Waits for the model's wardrobe to be built and for the end of a frame before
            // attaching.
            yield return this.WaitForBool(m_PreviewModel.GetComponent<Wardrobe>().IsBuilt, true);
            yield return new WaitForEndOfFrame();

            m_WeaponId = weaponId;
            ItemManager.ItemData weaponItemData = Manager.GetItemManager().GetItemData(m_WeaponId);
            m_Weapon = new Weapon(weaponItemData.m_WeaponType, m_PreviewModel.transform, -1, small, Color.white, m_Wardrobe.IsBackerOutfit());
            m_Weapon.Attach(m_PreviewModel.transform);
            m_Weapon.Hide(true);

            int weaponClassInt = (int) m_Weapon.GetClass();
            // The animator's weapon-state integer receives the numeric value of the weapon's
            // class.
            animator.SetInteger(AIEntity.m_APweaponState, weaponClassInt);

            Weapons.AnimateWeaponOut(animator, m_Weapon.GetClass(), false);

            // The weapon stays hidden for one frame while the draw animation starts, and is shown
            // after that.
            yield return new WaitForEndOfFrame();

            m_Weapon.Show(false, true);
            // The weapon's renderers join the list, so they are shown only during DoRender.
            m_Renderers = GetComponentsInChildren<Renderer>(true).ToList();
            SetVisible(false);
        }
    }

    private Animator Animator
    {
        get { return m_PreviewModel.GetComponent<Animator>(); }
    }

    /// <summary>
    /// Clears the id as well, so m_WeaponId is -1 whenever no weapon exists.
    /// </summary>
    private void DestroyWeaponModel()
    {
        if (m_Weapon != null)
        {
            m_Weapon.DestroyPhysical();
            m_Weapon = null;

            m_WeaponId = -1;
        }
    }


    /// <summary>
    /// Copies type, seed and sex from the instance, snaps the model to the joint, copies the
    /// instance's wardrobe data, rebuilds the body and waits for it to build.
    /// </summary>
    public void PreviewWardrobeInstance(Wardrobe wardrobe)
    {
        // A preview of the same build instance is skipped so the model is not rebuilt.
        if (wardrobe && m_Wardrobe && wardrobe.WardrobeBuildInstance == m_Wardrobe.WardrobeBuildInstance)
        {
            return;
        }

        m_Wardrobe = wardrobe;
		if (!CreatePreviewModel(m_Wardrobe))
		{
			return;
		}

		Wardrobe wardrobeInstance = m_PreviewModel.GetComponent<Wardrobe>();
		if (m_Wardrobe != null)
		{
			wardrobeInstance.Networkm_WardrobeType = m_Wardrobe.m_WardrobeType;
			wardrobeInstance.RandomSeed = m_Wardrobe.RandomSeed;
			wardrobeInstance.Networkm_Sex = m_Wardrobe.m_Sex;
		}
		// Transform and animator setup comes before CopyFrom and before the body is rebuilt.
		ConfigAnimAndTransform(wardrobeInstance);
		if (m_Wardrobe != null)
			wardrobeInstance.CopyFrom(m_Wardrobe);

		gameObject.SetActive(true);

        wardrobeInstance.ReconstructBody(WardrobeManager.Sex.Both);

		WaitOnWardrobe(wardrobeInstance);
    }

	/// <summary>
	/// The same prefab reference as the current one is skipped; a new one uses a template made from
	/// the prefab itself.
	/// </summary>
	public void PreviewWardrobePrefab(Wardrobe wardrobePrefab)
	{
        if (wardrobePrefab == m_Wardrobe)
        {
            return;
        }

		m_Wardrobe = wardrobePrefab;

		if (!CreatePreviewModel(m_Wardrobe, true))
		{
			return;
		}

        Wardrobe wardrobeInstance = m_PreviewModel.GetComponent<Wardrobe>();

		wardrobeInstance.Networkm_WardrobeType = m_Wardrobe.m_WardrobeType;
		wardrobeInstance.RandomSeed = m_Wardrobe.RandomSeed;
        ConfigAnimAndTransform(wardrobeInstance);
        wardrobeInstance.CopyFrom(m_Wardrobe);
        // A prefab whose sex is Both gets a random sex for the preview.
        wardrobeInstance.Networkm_Sex = m_Wardrobe.m_Sex != WardrobeManager.Sex.Both ? m_Wardrobe.m_Sex : Wardrobe.GenerateRandomSex();

		gameObject.SetActive(true);

        wardrobeInstance.ReconstructBody(WardrobeManager.Sex.Both);

		WaitOnWardrobe(wardrobeInstance);
	}

    /// <summary>
    /// Places the model at the joint's origin with no rotation, so the camera framing is the same
    /// for every model.
    /// </summary>
    private void ConfigAnimAndTransform(Wardrobe newWardrobe)
    {
        newWardrobe.Animator.applyRootMotion = false; // applyRootMotion would force the preview model to constantly translate
        m_PreviewModel.SetParent(m_ModelJoint, false);
        m_PreviewModel.transform.localPosition = Vector3.zero;
        m_PreviewModel.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Builds the model from the default template and the cloneable's own config, type, sex and
    /// seed.
    /// </summary>
    public void PreviewCloneable(CloneableData cloneableData)
    {
        m_Wardrobe = null;
        gameObject.SetActive(true);
        WaitOnWardrobe(CreatePreviewModel(cloneableData.WardrobeConfigurationData, cloneableData.WardrobeType, cloneableData.Sex, cloneableData.RandomSeed));
    }

    /// <summary>
    /// Returns null if no model could be created; otherwise sets the wardrobe fields, snaps it to
    /// the joint and adds the config's child rig when it has one.
    /// </summary>
    private Wardrobe CreatePreviewModel(WardrobeConfigData wardrobeConfigData, WardrobeManager.WardrobeType wardrobeType, WardrobeManager.Sex sex, int seed)
    {
        if (!CreatePreviewModel())
        {
            return null;
        }

        Wardrobe newWardrobe = m_PreviewModel.GetComponent<Wardrobe>();
        newWardrobe.Networkm_WardrobeType = wardrobeType;
        newWardrobe.RandomSeed = seed;
        newWardrobe.Networkm_Sex = sex;
        newWardrobe.CopyFrom(wardrobeConfigData);

        ConfigAnimAndTransform(newWardrobe);

        if (wardrobeConfigData.ChildRig != null)
        {
            RigReference rigReference = Instantiate(wardrobeConfigData.ChildRig);
            rigReference.transform.SetParent(m_PreviewModel.transform, false);
        }

        return newWardrobe;
    }
    
	/// <summary>
	/// Destroying the old model first also stops any weapon switch and removes the weapon.
	/// </summary>
	private bool CreatePreviewModel(Wardrobe wardrobe = null, bool prefab = false)
	{
		DestroyPreviewModel();
		m_PreviewModel = (Transform)Instantiate(GetPreviewTemplate(wardrobe, prefab));
		m_PreviewModel.gameObject.SetActive(true);

		if (m_PreviewModel == null)
		{
			Debug.Log("Failed to instantiate preview model template.");
			return false;
		}

		return true;
	}

	/// <summary>
	/// Chooses the template in this order: a prefab passed as such, the prefab found through the
	/// instance's UID, then the default template.
	/// </summary>
	private Transform GetPreviewTemplate(Wardrobe wardrobeInstance, bool isPrefab = false)
	{
		if (wardrobeInstance != null)
		{
			if (isPrefab)
			{
				return GetModelPreviewTemplate(wardrobeInstance.gameObject);
			}

			UID wardrobePrefabUID = m_Wardrobe.GetComponent<UID>();
            
            if (wardrobePrefabUID != null)
			{
                GameObject prefab;
				if ((prefab = wardrobePrefabUID.Prefab()) != null)
				{
					return GetModelPreviewTemplate(prefab);
				}
			}
		}

		return m_DefaultPreviewModelTemplate;
	}

	/// <summary>
	/// Returns null for an object active in the scene; otherwise returns one stripped template per
	/// prefab, cached by instance id.
	/// </summary>
	private Transform GetModelPreviewTemplate(GameObject prefab)
	{
		if (prefab.activeInHierarchy)
		{
			Debug.LogError("GetModelPreviewTemplate: \"prefab\" must be prefab!");
			return null;
		}

		Transform ModelPreviewTemplate;
		int prefabKey = prefab.GetInstanceID();

		// A cached template that has been destroyed fails the null check and is made again.
		if (ModelPreviewTemplates.TryGetValue(prefabKey, out ModelPreviewTemplate) && ModelPreviewTemplate != null)
		{
			return ModelPreviewTemplate;
		}

		// The prefab is made inactive for the copy, so the clone is created inactive and its
		// scripts' Awake does not run; the prefab's own active state is restored after.
		bool wereObjectsInInstanceEnabled = prefab.activeSelf;

		prefab.SetActive(false);

		ModelPreviewTemplate = Instantiate(prefab.transform);
		ModelPreviewTemplate.transform.SetParent(ModelPreviewTemplatesParent, false);

		prefab.SetActive(wereObjectsInInstanceEnabled);

		PreparePreviewTemplate(ModelPreviewTemplate);

		ModelPreviewTemplates[prefabKey] = ModelPreviewTemplate;

		return ModelPreviewTemplate;
	}

    /// <summary>
    /// Returns the first slot, in array order, whose bone the wardrobe has; e.g. with Head then
    /// Chest and no head bone, the chest bone is used; an empty array or no match gives null.
    /// </summary>
    private Transform FindTrackingJoint(Wardrobe wardrobe)
    {
        if (m_TrackingJoints.Length > 0)
        {
            return m_TrackingJoints.Select(trackingJoint => {
                return wardrobe.GetBodySlotBone(trackingJoint);
            }).FirstOrDefault(bodySlotBone => bodySlotBone != null);
        }

        return null; // not found;
    }

    /// <summary>
    /// With no tracking joint found, the assembly stays where CameraAssembly placed it.
    /// </summary>
    private void PositionCamera(Wardrobe wardrobe)
    {
        if (m_ModelJoint != null && CameraAssembly != null)
        {
            CameraAssembly.gameObject.SetActive(true);

            Transform jointToTrack = FindTrackingJoint(wardrobe);
                
            if (jointToTrack != null)
                CameraAssembly.SetParent(jointToTrack, false); // attach to our jointToTrack with local position of 0,0,0
        }
    }

	/// <summary>
	/// Rotates the joint rather than the model about its up axis, and only when a model exists.
	/// </summary>
	public void RotateY(float deltaRads)
	{
		if (m_PreviewModel)
			m_ModelJoint.transform.Rotate(Vector3.up, deltaRads);
	}

	/// <summary>
	/// The camera renders only through the explicit Render call in DoRender.
	/// </summary>
	private void Awake()
	{
		ModelPreviewCamera.enabled = false; // Disable the rendering camera
	}

	/// <summary>
	/// Each enable takes a fresh pooled texture, which OnDisable releases.
	/// </summary>
	private void OnEnable()
	{
		ModelPreviewCamera.targetTexture = GetTemporaryTexture();
		ModelPreviewCamera.enabled = false; // disable render
	}

	/// <summary>
	/// Pooled textures must be given back with ReleaseTemporary.
	/// </summary>
	public RenderTexture GetTemporaryTexture()
	{

		return RenderTexture.GetTemporary((int)m_TextureDimensions.x, (int)m_TextureDimensions.y, m_TextureDepth, m_TextureFormat);
	}

    /// <summary>
    /// Returns a texture of the preview's size in the read format from Utils, without mipmaps.
    /// </summary>
    public Texture2D CreateCompatibleTexture2D()
    {
        RenderTexture renderTexture = GetTemporaryTexture();
        RenderTexture.ReleaseTemporary(renderTexture); // immediately release this, it wont be colliected by GC.
        
        TextureFormat format = Utils.GetSupportedReadPixleFormat();
        Texture2D texture = new Texture2D((int)m_TextureDimensions.x, (int)m_TextureDimensions.y, format, false); // False means no mip mapping
        return texture;
    }

	public static void ReleaseTemporaryTexture(RenderTexture renderTexture)
	{
		RenderTexture.ReleaseTemporary(renderTexture);
	}

	void Update()
	{
		if (Application.isPlaying)
		{
			if (m_DisplayingModel)
			{
				DoRender();
			}
		}
	}

	/// <summary>
	/// Saves the scene's skybox and ambient light, applies the preview values, enables the
	/// renderers for one Render, then hides them and restores both settings.
	/// </summary>
	public void DoRender()
	{
		// should be enabled right before render, then disabled.
		ModelPreviewCamera.enabled = true;

		Material skybox = RenderSettings.skybox;
		Color ambientLight = RenderSettings.ambientLight;

		// The preview skybox is applied only when the camera clears to skybox and one is set.
		if (ModelPreviewCamera.clearFlags == CameraClearFlags.Skybox && m_Skybox != null)
		{
			RenderSettings.skybox = m_Skybox;
		}
		RenderSettings.ambientLight = m_AmbientColor;
		SetVisible(true);
        ModelPreviewCamera.Render();
		SetVisible(false);
		RenderSettings.ambientLight = ambientLight;

        ModelPreviewCamera.enabled = false;
        RenderSettings.skybox = skybox;
	}

	/// <summary>
	/// Stops rendering and frees the camera assembly, the model, the weapon and the texture; the
	/// coroutine handles are cleared so the Stop helpers do not act on old routines.
	/// </summary>
	private void OnDisable()
	{
		m_DisplayingModel = false;

		if (m_CameraAssembly != null)
		{
			Manager.Destroy(m_CameraAssembly.gameObject);
			m_CameraAssembly = null;
		}

		DestroyPreviewModel();

		// free texture memory when hiding
		if (RenderTexture != null)
		{
			ReleaseTemporaryTexture(RenderTexture);
		}

		m_Wardrobe = null;
		m_Camera = null; // garanttee new camera refrence

        m_WaitForWardobeRoutine = null;
        m_SwitchWeaponRoutine = null;
    }

	/// <summary>
	/// Also stops a running weapon switch and destroys the weapon, so no weapon is left behind.
	/// </summary>
	private void DestroyPreviewModel()
	{
		if (m_PreviewModel != null)
		{
			Manager.Destroy(m_PreviewModel.gameObject);
			m_PreviewModel = null;
		}

		StopWeaponSwitchRoutine();
		DestroyWeaponModel();
	}

	private void StopWeaponSwitchRoutine()
	{
		if (m_SwitchWeaponRoutine != null)
		{
			StopCoroutine(m_SwitchWeaponRoutine);
			m_SwitchWeaponRoutine = null;
		}
	}

	public bool CanPreviewWardrobeInstance(Wardrobe wardrobeInstance)
    {
        return true; // used to display "x" if no preview available.
    }
}
