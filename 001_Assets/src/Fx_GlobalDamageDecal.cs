/*
 * Publishes shader-wide values for a damage-decal effect. At Start it rotates the three world axes
 * by eulerAngles and sets them as global vectors. During play, each LateUpdate sets the world up
 * direction expressed in the view space of a camera found at Start. DestructionType holds per-type
 * decal textures, heat, alpha and mask settings for the inspector, and its Range attributes bound
 * only the inspector sliders.
 */
using UnityEngine;

[System.Serializable]
public class DestructionType
{
	public Texture diffuse;
	public Texture normal;
	public Texture material;
	public Texture height;
	public Color heatColorA;
	public Color heatColorB;
	[Range(0.0f, 32.0f)]
	public float heatGradientStrength = 1.0f;
	[Range(0.0f, 32.0f)]
	public float heatGradientPower = 1.0f;
	[Range(0.0f, 8.0f)]
	public float heatIntensity = 1.0f;
	[Range(0.0f, 2.0f)]
	public float projectionScale = 0.045f;
	[Range(0.0f, 2.0f)]
	public float parallaxScale = 1.0f;
	[Range(0.0f, 1.0f)]
	public float alphaTest;
	public bool alphaTestMode;
	[Range(0.0f, 32.0f)]
	public float alphaGradientStrength = 4.0f;
	[Range(0.0f, 32.0f)]
	public float alphaGradientPower = 4.0f;
	[Range(0.0f, 1.0f)]
	public float alpha = 1.0f;
	public bool invertRadiusGradient = false;
	[Range(0.0f, 32.0f)]
	public float radiusGradientStrength = 1.0f;
	[Range(0.0f, 32.0f)]
	public float radiusGradientPower = 1.0f;
	public bool debugRealTimeBaseValuesEditUpdate;
	public Color am1_Color = Color.grey;
	public alphaWSAngle am1_alphaAngleMask = alphaWSAngle.None;
	[Range(-1.0f, 1.0f)]
	public float am1_HeightOffset = 0.5f;
	[Range(-1.0f, 1.0f)]
	public float am1_ClampMin = -1.0f;
	[Range(-1.0f, 1.0f)]
	public float am1_ClampMax = 1.0f;
	[Range(0.0f, 32.0f)]
	public float am1_Strength = 1.0f;
	public Color am2_Color = Color.grey;
	public alphaWSAngle am2_alphaAngleMask = alphaWSAngle.None;
	[Range(-1.0f, 1.0f)]
	public float am2_HeightOffset = 0.5f;
	[Range(-1.0f, 1.0f)]
	public float am2_ClampMin = -1.0f;
	[Range(-1.0f, 1.0f)]
	public float am2_ClampMax = 1.0f;
	[Range(0.0f, 32.0f)]
	public float am2_Strength = 1.0f;
}

////////////////////////////////////
//
// Fx_GlobalDamageDecal
//
///////////////////////////////////
[ExecuteInEditMode]
public class Fx_GlobalDamageDecal : MonoBehaviour
{
	public DestructionType[] m_destructiontype;
	public Vector3 eulerAngles;
	public Vector3 World2ViewUpVec;

	private Camera cam;

	void Start()
	{
		// setProperties runs only here, so a later change to eulerAngles takes effect only when
		// Start runs again.
		setProperties();
		cam = sCamera.main;
		if (cam == null)
		{
			// Falls back to any Camera in the scene when sCamera.main yields none.
			cam = FindObjectOfType(typeof(Camera)) as Camera;
		}

	}
	void LateUpdate()
	{
		// Restricted to play mode, so in the editor the global up vector is not refreshed.
		if (Application.isPlaying)
			setPropertiesFromCamera();
	}
	private void setProperties()
	{
		// The three rotated unit vectors stay orthonormal; for eulerAngles (0,90,0), X becomes
		// (0,0,-1) and Z becomes (1,0,0).
		Quaternion rotation = Quaternion.Euler(eulerAngles.x, eulerAngles.y, eulerAngles.z);

		Vector3 VecX = Vector3.right;
		VecX = rotation * VecX;

		Shader.SetGlobalVector("_DamageDecalGlobalX", VecX);

		Vector3 VecY = Vector3.up;
		VecY = rotation * VecY;

		Shader.SetGlobalVector("_DamageDecalGlobalY", VecY);

		Vector3 VecZ = Vector3.forward;
		VecZ = rotation * VecZ;

		Shader.SetGlobalVector("_DamageDecalGlobalZ", VecZ);
	}

	private void setPropertiesFromCamera()
	{
		// MultiplyVector ignores translation and w is 0, so the value is a pure direction; for an
		// unrotated camera it is (0,1,0).
		Vector3 upToView = cam.worldToCameraMatrix.MultiplyVector(new Vector3(0,1,0));
		Vector4 upToView4 = new Vector4(upToView.x, upToView.y, upToView.z, 0);

		Shader.SetGlobalVector("_World2ViewUpVec", upToView4);
	}
}
