using UnityEngine;


//looks for all the objects with a tagname in this case xray, and renders them into a  texture  render as a preprocess to affects image on render image
public class Fx_CustomDepthNormals : MonoBehaviour {

	//this is a camera copy of the main cam
	//of which I render objects into the custDpthNrmCameraRendertexture
	//before the main cam can render
	[HideInInspector]
	public RenderTexture custDpthNrmCameraRendertexture;

	[HideInInspector]
	public Camera custDpthNrmCamera;

	public Shader replacementShader;
	
	public string replacementTag;


	[HideInInspector]
	public Camera mainCam;
	void Start() {

		initialise();



	}


	void OnPreCull()
	{

		if (mainCam !=null)
		{	
			
			custDpthNrmCamera.fieldOfView = mainCam.fieldOfView;
			// Any texture left over from a frame in which OnPostRender did not run is released
			// before a new one is taken.
			custDpthNrmCameraRendertexture = ReleaseTempRenderTexture(custDpthNrmCameraRendertexture);
			
			// The HDR format keeps depth and normal values outside the 0 to 1 range.
			custDpthNrmCameraRendertexture = RenderTexture.GetTemporary(Screen.width,	Screen.height, 16 , RenderTextureFormat.DefaultHDR);
			
			custDpthNrmCamera.targetTexture = custDpthNrmCameraRendertexture;					
			
			custDpthNrmCamera.RenderWithShader(replacementShader, replacementTag);
			
			// The global is valid only until OnPostRender returns the texture to the pool.
			Shader.SetGlobalTexture("_custDpthNrm", custDpthNrmCameraRendertexture);


		} else {
			Debug.LogWarning(" effect is Missing Shader/Material or parent Camera");
		}
	}

	 
	void OnPostRender () {


		custDpthNrmCameraRendertexture = ReleaseTempRenderTexture(custDpthNrmCameraRendertexture);
	}
	
	void OnDestroy () {
		custDpthNrmCameraRendertexture = ReleaseTempRenderTexture(custDpthNrmCameraRendertexture);
	}
	
	void initialise () {
		
		if (mainCam == null)
			mainCam = GetComponent<Camera>();
		
		if (custDpthNrmCamera == null) {

			GameObject gameObj = new GameObject("customDepthNormalCamera");
			custDpthNrmCamera = gameObj.AddComponent<Camera>();
		
		}
		
		custDpthNrmCamera.CopyFrom(mainCam);

		custDpthNrmCamera.transform.parent = mainCam.transform;
		//set to disable by default, use OnPrecull to renderwith siloutte when drawing the Main camera scene
		custDpthNrmCamera.enabled = false;
		custDpthNrmCamera.clearFlags = CameraClearFlags.SolidColor;
		
		custDpthNrmCamera.backgroundColor = new Color(0,0,0,0);
		
		custDpthNrmCamera.renderingPath = RenderingPath.Forward;
		
		custDpthNrmCamera.depthTextureMode = DepthTextureMode.None;

	
		
	}

	/// <summary>
	/// Always returns null so that callers can clear their reference in the same statement.
	/// </summary>
	RenderTexture ReleaseTempRenderTexture(RenderTexture rt) {

		if (rt != null) {
			RenderTexture.ReleaseTemporary(rt);
		}
		return null;
	}
}
