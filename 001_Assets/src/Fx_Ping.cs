/*
 * Full-screen effect on the camera this component sits on. Each OnRenderImage passes the camera's
 * frustum corner rays and position to fXPingMaterial and draws a screen quad through it.
 * Alongside, it keeps a top-down orthographic copy of _dmMapCamera centred on targetPosition,
 * which renders into a temporary texture. It hands the material that texture, the world XZ extents
 * it covers, and the target, radius, fade and gradient. Awake prepares the material and property
 * IDs, OnEnable activates and sizes the map camera, OnDisable deactivates it and frees its
 * texture, and OnDestroy destroys it.
 */
using UnityEngine;

[ExecuteInEditMode]

public class Fx_Ping : MonoBehaviour
{
	public Shader fXPingShader;
	[HideInInspector]
	public Material fXPingMaterial;

	public float edgeExp = 0.5f;
	public float sampleDist = 0.7f;
	public float _Radius;
	public float _Fade;
	public Texture2D _Gradient;
	/// <summary>
	/// Setting through this property moves the map camera only when the value changes; writing the
	/// targetPosition field directly does not move it.
	/// </summary>
	public Vector3 TargetPosition
	{
		set
		{
			if (targetPosition != value)
			{
				targetPosition = value;
				PositionCamera();
			}
		}
	}
	public Vector3 targetPosition;

	public Vector2 minWorldExtentXz;
	public Vector2 maxWorldExtentXz;

	public float Radius
	{
		// Clamps to the maximum: with _MaxRadius 60, assigning 75 stores 60.
		set { _Radius = Mathf.Min(value, _MaxRadius); }
	}
	public float MaxRadius
	{
		get { return _MaxRadius; }
		set
		{
			// Changing the maximum re-clamps the current radius, then resizes the map camera and
			// reallocates its texture.
			if (_MaxRadius != value)
			{
				_MaxRadius = value;
				Radius = _Radius;
				SetMapCameraSize();
			}
		}
	}
	public Camera _dmMapCamera;
	/// <summary>
	/// Creates the instance on first access, so any method that reads this property can trigger
	/// construction.
	/// </summary>
	public Camera DmMapCamera
	{
		get
		{
			if (_mapCameraInstance == null)
			{
				ConstructMapCamera();
			}
			return _mapCameraInstance;
		}
	}

	private void ConstructMapCamera()
	{
		DestroyMapCamera();            // safety
		_mapCameraInstance = Instantiate(_dmMapCamera) as Camera;
		_mapCameraInstance.orthographic = true;
		// _mapCameraInstance is already set here, so DmMapCamera returns the new instance instead
		// of constructing again.
		_mapCameraInstance.gameObject.name = DmMapCamera.name + "_Fx_Ping";
		_mapCameraInstance.gameObject.SetActive(false);     // explicitly deactivate until scripting activates
	}
	void Awake()
	{
		// Passes the serialized value through the clamping setter.
		Radius = _Radius;
		if (fXPingMaterial == null && fXPingShader != null) fXPingMaterial = new Material(fXPingShader);
		GetPropertyIds();
	}
	int _sampleDistanceId;
	int _exponentId;
	int _radiusId;
	int _gradientId;
	int _mapSrcId;
	int _targetId;
	int _minWorldExtentId;
	int _maxWorldExtentId;
	int _fadeId;
	private void GetPropertyIds()
	{
		_sampleDistanceId = Shader.PropertyToID("_SampleDistance");
		_exponentId = Shader.PropertyToID("_Exponent");
		_radiusId = Shader.PropertyToID("_Radius");
		_gradientId = Shader.PropertyToID("_Gradient");
		_mapSrcId = Shader.PropertyToID("_MapSrc");
		_targetId = Shader.PropertyToID("_Target");
		_minWorldExtentId = Shader.PropertyToID("_MinWorldExtentXz");
		_maxWorldExtentId = Shader.PropertyToID("_MaxWorldExtentXz");
		_fadeId = Shader.PropertyToID("_Fade");
	}
	private void InitMapCamera()
	{
		DmMapCamera.gameObject.SetActive(true);         // safety
		// Points the camera's forward straight down so that its view spans the XZ plane.
		DmMapCamera.transform.rotation = Quaternion.LookRotation(Vector3.down);
		PositionCamera();
		SetMapCameraSize();
	}
	protected Camera _mapCameraInstance;

	public float _MaxRadius = 60.0f;
	private void SetMapCameraSize()
	{
		// A cube of side twice the max radius, at least 1: _MaxRadius 60 gives 120, and 0.2 gives
		// 1.
		float diameter = Mathf.Max(1.0f, 2.0f * _MaxRadius);
		DmMapCamera.SetOrthToFit(new Bounds(targetPosition, new Vector3(diameter, diameter, diameter)));
		UpdateCameraExtents();
		CreateMapViewTexture();
	}
	private void PositionCamera()
	{
		// Keeps the camera's current height and moves it only in X and Z.
		DmMapCamera.transform.position = new Vector3(targetPosition.x, DmMapCamera.transform.position.y, targetPosition.z);
		UpdateCameraExtents();
	}

	/*
     * Update map camera alignment extents based on newly updated position and size
     */
	private void UpdateCameraExtents()
	{
		// The Vector2 gives viewport depth 0; with an orthographic camera looking straight down,
		// depth changes only Y, so the XZ corners are unaffected.
		Vector3 worldExtentMin = DmMapCamera.ViewportToWorldPoint(Vector2.zero);
		this.minWorldExtentXz = new Vector2(worldExtentMin.x, worldExtentMin.z);
		Vector3 worldExtentMax = DmMapCamera.ViewportToWorldPoint(Vector2.one);
		this.maxWorldExtentXz = new Vector2(worldExtentMax.x, worldExtentMax.z);
	}
	private void CreateMapViewTexture()
	{
		FreeMapViewTexture();       // safety
		// 16 texels per unit of max radius: _MaxRadius 60 gives a 960 by 960 texture.
		int texSize = (int)(_MaxRadius * 16);
		DmMapCamera.targetTexture = RenderTexture.GetTemporary(texSize, texSize, 24, RenderTextureFormat.ARGB32);
	}
	private void FreeMapViewTexture()
	{
		if (DmMapCamera.targetTexture != null)
		{
			// A temporary texture is returned to the pool before the camera's reference is
			// cleared.
			RenderTexture.ReleaseTemporary(DmMapCamera.targetTexture);
			DmMapCamera.targetTexture = null;
		}
	}
	void OnEnable()
	{
		InitMapCamera();
	}
	private void DestroyMapCamera()
	{
		if (_mapCameraInstance)
		{
			FreeMapViewTexture();
			Manager.Destroy(_mapCameraInstance.gameObject);
		}
	}
	void OnDisable()
	{
		if (_mapCameraInstance)
		{
			// The instance is kept for OnEnable to reactivate.
			_mapCameraInstance.gameObject.SetActive(false);
			FreeMapViewTexture();
		}
	}
	void OnDestroy()
	{
		if (_mapCameraInstance && _mapCameraInstance.gameObject)
		{
			Manager.Destroy(_mapCameraInstance.gameObject);
		}
		_mapCameraInstance = null;
	}
	// Use this for initialization
	void Start()
	{

	}
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		//pass standard material values
		setUpFXPing();

		CustomGraphicsBlit(source, destination, fXPingMaterial, 0);

		//FXsettings and maps
		fXPingMaterial.SetFloat(_sampleDistanceId, sampleDist);
		fXPingMaterial.SetFloat(_exponentId, edgeExp);
		fXPingMaterial.SetFloat(_radiusId, _Radius);
		fXPingMaterial.SetTexture(_gradientId, _Gradient);
		fXPingMaterial.SetTexture(_mapSrcId, DmMapCamera.targetTexture);
		fXPingMaterial.SetVector(_targetId, targetPosition);
		fXPingMaterial.SetVector(_minWorldExtentId, minWorldExtentXz);
		fXPingMaterial.SetVector(_maxWorldExtentId, maxWorldExtentXz);
		fXPingMaterial.SetFloat(_fadeId, _Fade);
	}
	private float CAMERA_NEAR = 0.5f;
	private float CAMERA_FAR = 50f;
	private float CAMERA_FOV = 60f;
	private float CAMERA_ASPECT_RATIO = 1.333333f;
	void setUpFXPing()
	{
		//passing camera vars 
		CAMERA_NEAR = GetComponent<Camera>().nearClipPlane;
		CAMERA_FAR = GetComponent<Camera>().farClipPlane;
		CAMERA_FOV = GetComponent<Camera>().fieldOfView;
		CAMERA_ASPECT_RATIO = GetComponent<Camera>().aspect;

		Matrix4x4 frustumCorners = Matrix4x4.identity;

		float fovWHalf = CAMERA_FOV * 0.5f;

		// Half-extents of the near plane: near 0.5, fov 60 and aspect 1.333 give tan 30° ≈ 0.577,
		// toTop ≈ 0.289 and toRight ≈ 0.385.
		Vector3 toRight = GetComponent<Camera>().transform.right * CAMERA_NEAR * Mathf.Tan(fovWHalf * Mathf.Deg2Rad) * CAMERA_ASPECT_RATIO;
		Vector3 toTop = GetComponent<Camera>().transform.up * CAMERA_NEAR * Mathf.Tan(fovWHalf * Mathf.Deg2Rad);

		Vector3 topLeft = (GetComponent<Camera>().transform.forward * CAMERA_NEAR - toRight + toTop);
		// Scales the near-plane corner ray out to the far plane: with the values above, |topLeft|
		// ≈ 0.694, so the scale is 0.694 × 50 / 0.5 ≈ 69.4; by symmetry all four corners share
		// this length.
		float CAMERA_SCALE = topLeft.magnitude * CAMERA_FAR / CAMERA_NEAR;

		topLeft.Normalize();
		topLeft *= CAMERA_SCALE;

		Vector3 topRight = (GetComponent<Camera>().transform.forward * CAMERA_NEAR + toRight + toTop);
		topRight.Normalize();
		topRight *= CAMERA_SCALE;

		Vector3 bottomRight = (GetComponent<Camera>().transform.forward * CAMERA_NEAR + toRight - toTop);
		bottomRight.Normalize();
		bottomRight *= CAMERA_SCALE;

		Vector3 bottomLeft = (GetComponent<Camera>().transform.forward * CAMERA_NEAR - toRight - toTop);
		bottomLeft.Normalize();
		bottomLeft *= CAMERA_SCALE;

		// The row order TL, TR, BR, BL matches the z values written per corner in
		// CustomGraphicsBlit.
		frustumCorners.SetRow(0, topLeft);
		frustumCorners.SetRow(1, topRight);
		frustumCorners.SetRow(2, bottomRight);
		frustumCorners.SetRow(3, bottomLeft);

		fXPingMaterial.SetMatrix("_FrustumCornersWS", frustumCorners);
		fXPingMaterial.SetVector("_CameraWS", GetComponent<Camera>().transform.position);
	}
	static void CustomGraphicsBlit(RenderTexture source, RenderTexture dest, Material fxMaterial, int passNr)
	{
		// Draws straight into dest, and the material's pass receives source as _MainTex.
		RenderTexture.active = dest;

		fxMaterial.SetTexture("_MainTex", source);

		GL.PushMatrix();
		GL.LoadOrtho(); // Note: z value of vertices don't make a difference because we are using ortho projection

		fxMaterial.SetPass(passNr);

		// The quad covers the 0..1 ortho range with matching texcoords; each corner's z (BL 3, BR
		// 2, TR 1, TL 0) equals that corner's row in _FrustumCornersWS, so the two must change
		// together.
		GL.Begin(GL.QUADS);

		GL.MultiTexCoord2(0, 0.0f, 0.0f);
		GL.Vertex3(0.0f, 0.0f, 3.0f); // BL

		GL.MultiTexCoord2(0, 1.0f, 0.0f);
		GL.Vertex3(1.0f, 0.0f, 2.0f); // BR

		GL.MultiTexCoord2(0, 1.0f, 1.0f);
		GL.Vertex3(1.0f, 1.0f, 1.0f); // TR

		GL.MultiTexCoord2(0, 0.0f, 1.0f);
		GL.Vertex3(0.0f, 1.0f, 0.0f); // TL

		GL.End();
		GL.PopMatrix();
	}
}
