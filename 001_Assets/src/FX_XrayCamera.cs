using UnityEngine;

//looks for all the objects with a tagname in this case xray, and renders them into a  texture  render as a preprocess to affects image on render image
public class FX_XrayCamera : MonoBehaviour {
	
	/// <summary>
	/// Renders objects matching replacementTag through replacementShader into temporary colour and
	/// depth textures every frame, and publishes them as _XrayColor and _XrayDepth.
	/// </summary>
	private Material xrayCameraMaterial;
	public Shader xrayCameraShader;


	[HideInInspector]
	public RenderTexture xRayCameraRendertexture;
	public RenderTexture xRayCameraDepthtexture;
	
	[HideInInspector]
	public Camera xRayCamera;

	public Shader replacementShader;
	
	public string replacementTag;

	[HideInInspector]
	public Camera mainCam;

	FX_Xray m_Xray;

	bool texturesHeld;

	void Start() {

		initialise();

	}
	
	void initialise () {
			xRayCamera = GetComponent<Camera>();
		
		if (xrayCameraShader != null) {
			xrayCameraMaterial = new Material(xrayCameraShader);
		} else {
			Debug.LogWarning("FX_XrayCamera Xray effect is Missing Shader/Material or parent Camera");
		}
		
		// Expects this object to be a child of the main camera; without a parent, reaching for
		// transform.parent throws.
		if (mainCam == null)
			mainCam = transform.parent.GetComponent<Camera>();

		if (m_Xray == null) 
			m_Xray = transform.parent.GetComponent<FX_Xray>();


	}


	void OnPreCull()
	{

		if (xrayCameraMaterial != null && mainCam != null)
		{	

			// The field of view is matched every frame so that the x-ray image lines up with the
			// main camera's image.
			xRayCamera.fieldOfView = mainCam.fieldOfView;

		// Both textures are taken from the pool on each cull and returned on the next cull, so
		// they stay valid for the rest of the frame.
		ReleaseTextures();
		xRayCameraRendertexture = RenderTexture.GetTemporary(Screen.width,	Screen.height, 24 , RenderTextureFormat.Default);

				xRayCameraDepthtexture= RenderTexture.GetTemporary(Screen.width, Screen.height, 0, RenderTextureFormat.Default);
				texturesHeld = true;
				xRayCamera.clearFlags = CameraClearFlags.SolidColor;

				xRayCamera.backgroundColor = new Color(0,0,0,0);

			// A depth of -2 makes this camera render before cameras with a higher depth, so its
			// textures exist before the main camera composites them.
			xRayCamera.depth = -2;
			

			xRayCamera.targetTexture = xRayCameraRendertexture;
			
			xRayCamera.renderingPath = RenderingPath.Forward;

			xRayCamera.depthTextureMode = DepthTextureMode.Depth;

			xRayCamera.SetReplacementShader(replacementShader, replacementTag);



		} else {
			Debug.LogWarning("FX_XrayCamera Xray effect is Missing Shader/Material or parent Camera");
		}
	}
	
	void OnRenderImage (RenderTexture src, RenderTexture dest)
	{

		// Pass 0 of the material fills the depth texture; this has to run before the textures are
		// bound below.
		Graphics.Blit(null, xRayCameraDepthtexture, xrayCameraMaterial, 0);

		Graphics.Blit(src, dest);

		Shader.SetGlobalTexture("_XrayColor", xRayCameraRendertexture);
		Shader.SetGlobalTexture("_XrayDepth", xRayCameraDepthtexture);

		// The textures go back to the pool on the next cull or when this component is disabled.
	}

	void OnDisable()
	{
		if (texturesHeld && xRayCamera != null)
			xRayCamera.targetTexture = null;
		ReleaseTextures();
	}

	private void ReleaseTextures()
	{
		if (!texturesHeld)
			return;
		RenderTexture.ReleaseTemporary(xRayCameraDepthtexture);
		RenderTexture.ReleaseTemporary(xRayCameraRendertexture);
		texturesHeld = false;
	}


}
