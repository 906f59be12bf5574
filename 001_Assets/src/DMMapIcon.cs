/*
 * Gives its GameObject a flat quad icon on the DMMap layer. Start registers the icon with the
 * DMMap singleton and parents the quad under the map's icon container. It then lifts the quad to
 * 10 on the axis normal to the map plane, turns it to face that plane, and textures and tints it
 * with shadows off. A child sphere collider gives the icon a wider click target, sized from the
 * map's scale factor, and OnScaleChanged resizes it. Enable and disable only toggle the quad,
 * while destroy unregisters the icon and destroys the quad.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DMMapIcon : MonoBehaviour
{
	/// <summary>
	/// Y angle of the quad in the XZ orientation, applied after its 90 degree tilt about X.
	/// </summary>
	private const float MapIconRotationAngle = 315f;

	public Texture2D icon;

	public bool scaleWithZoom = true;

	public float m_ScaleIcon = 1f;

	public Color32 tint;

	[HideInInspector]
	public GameObject iconGO;

	public Material mat;

	public bool rotate;

    public bool rotateWithMap;

    private SphereCollider m_ColliderObject;

    public void Start()
	{
		// An undefined layer only logs an error, and setup still continues.
		if (LayerMask.NameToLayer(DMMap.DmMapLayerName) == -1)
		{
			Debug.LogError(string.Format("[{0}] - Layer is missing.  See the readme.txt", DMMap.DmMapLayerName));
		}
		// The container must exist before the quad is parented to it.
		DMMap.instance.CreateIconContainer();
		DMMap.instance.Add(this);
		iconGO = GameObject.CreatePrimitive(PrimitiveType.Quad);
		iconGO.transform.rotation = Quaternion.identity;
		// CreatePrimitive attaches a MeshCollider, which is removed so only the sphere from
		// ConfigureCollider takes hits.
		MeshCollider component = iconGO.GetComponent<MeshCollider>();
		if (component != null)
		{
			UnityEngine.Object.Destroy(component);
		}
		iconGO.name = "DMMapIcon_" + base.gameObject.name;
		iconGO.layer = LayerMask.NameToLayer(DMMap.DmMapLayerName);
		iconGO.transform.parent = DMMap.instance.iconContainer.transform;
		// Keeps the owner's position but overrides the coordinate normal to the map plane, e.g.
		// owner (5,2,7) in XZ gives (5,10,7).
		Vector3 position = base.gameObject.transform.position;
		Quaternion quaternion = iconGO.transform.rotation;
		// Holds Euler angles, and stays zero if the orientation matches no case.
		Vector3 zero = Vector3.zero;
		switch (DMMap.instance.orientation)
		{
		case MapOrientation.XZ:
			position.y = 10f;
			zero = new Vector3(90f, MapIconRotationAngle, 0f);
			break;
		case MapOrientation.XY:
			position.z = 10f;
			zero = new Vector3(0f, 180f, 0f);
			break;
		case MapOrientation.YZ:
			position.x = 10f;
			zero = new Vector3(0f, 270f, 0f);
			break;
		}
		iconGO.transform.position = position;
		quaternion.eulerAngles = zero;
		iconGO.transform.rotation = quaternion;
		DMMap.instance.SetScale(this);
		MeshRenderer component2 = iconGO.GetComponent<MeshRenderer>();
		component2.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		component2.receiveShadows = false;
		SetIconProperties();
		ConfigureCollider();
    }

    /// <summary>
    /// The sphere is parented to the owner, not the quad, at local origin because
    /// worldPositionStays is false. A kinematic, gravity-free rigidbody keeps physics from moving
    /// it.
    /// </summary>
    private void ConfigureCollider()
    {
        // add a margin collider to the marker to allow for easier mouse collisions. 
        GameObject newGo = new GameObject("DmMapUiCollider");
        newGo.transform.position = Vector3.zero;
        m_ColliderObject = newGo.AddComponent<SphereCollider>();

        Rigidbody rb = newGo.AddComponent<Rigidbody>();
        rb.detectCollisions = true;
        rb.isKinematic = true;
        rb.useGravity = false;

        m_ColliderObject.isTrigger = false;
        m_ColliderObject.radius = DMMap.instance.GetIconScaleFactor(this);
        newGo.transform.SetParent( transform, false );
        newGo.layer = LayerMask.NameToLayer( DMMap.DmMapLayerName );
        newGo.tag = "RenderBubbleIgnore";
    }

    private void SetIconProperties()
	{
		// A material assigned in the inspector is reused and overwritten with the tint and icon.
		if (mat == null)
		{
            mat = new Material( DMMap.instance.iconShader );
		}
		mat.SetColor("_Tint", tint);
		mat.SetTexture("_Icon", icon);
		iconGO.GetComponent<Renderer>().material = mat;
		Vector3 position = iconGO.transform.position;
		// Height is reapplied only for XZ; the other orientations keep what Start set.
		if (DMMap.instance.orientation == MapOrientation.XZ)
		{
			position.y = 10f;
		}
		iconGO.transform.position = position;
	}

	public void OnDisable()
	{
		// OnEnable can run before Start, when the quad does not exist yet.
		if (iconGO != null)
		{
			iconGO.SetActive(false);
		}
	}

	public void OnEnable()
	{
		if (iconGO != null)
		{
			iconGO.SetActive(true);
		}
	}

	public void OnDestroy()
	{
		// Without the map singleton, neither unregistering nor quad destruction happens.
		if (DMMap.instance == null)
		{
			return;
		}
		DMMap.instance.Remove(this);
		DestroyImmediate(iconGO);
	}

    public void OnScaleChanged()
    {
        // Does nothing before ConfigureCollider has run.
        if (m_ColliderObject)
        {
            m_ColliderObject.radius = DMMap.instance.GetIconScaleFactor(this);
        }
    }
}
