using System;
using UnityEngine;


/// <summary>
/// Describes one colour target: Id is the global shader texture name, while depth and format are
/// used for the temporary texture.
/// </summary>
[Serializable]
public class RtInfo {
	[HideInInspector]
	public RenderTexture tex;
	
	public string Id;

	public int depth;
	
	public RenderTextureFormat format;
}


//looks for all the objects with a tagname in this case xray, and renders them into a  texture  render as a preprocess to affects image on render image
public class Fx_CustomCameraRender : MonoBehaviour {

	//info on textures to be rendered
	public RtInfo[] rtInfo;

	//culling masks to use for the custom camera
	public LayerMask cullingMasks;

	//the custom camera that will render the textures set in rtinfo
	[HideInInspector]
	public Camera custCamera;

	//the replace shader for rendering in the objects they want to sort out. This must be a fragment shader, so it can render corretly to multiple render textures
	public Shader replacementShader;
	//tags id to target
	public string replacementTag;


	//main scene camera
	[HideInInspector]
	public Camera mainCam;

	[HideInInspector]
	public RenderBuffer[] rBCol;
	[HideInInspector]
	public RenderBuffer rBDepth;

	void Start() {

		initialise();


		// Sized once in Start, so rtInfo must not change length afterwards.
		rBCol = new RenderBuffer[rtInfo.Length];

	}


	void OnPreCull()
	{

		if (mainCam !=null)
		{	


			//start with the temp render texures
			GetTempRts();

			//should set the custom camera target texutres to these temporary renex textures
			custCamera.SetTargetBuffers(rBCol, rBDepth);

			//render the objects tagged for this replacement shader
			custCamera.RenderWithShader(replacementShader, replacementTag);

			// The bubble lights are on from this render until OnPostRender turns them off again.
			RenderBubble.Get().EnableLights();
		} else {
			Debug.LogWarning(" effect is Missing Shader/Material or parent Camera");
		}
	}

	void OnPostRender () {

		// Temporary textures live only for this frame; they are released after the main camera has
		// rendered.
		ReleaseTempRTs();
		RenderBubble.Get().DisableLights();
	}

	void OnDestroy () {
		ReleaseTempRTs();
	}

	void initialise () {

		if (mainCam == null)
			mainCam = GetComponent<Camera>();

		if (custCamera == null) {

			GameObject gameObj = new GameObject("customRenderCamera");
			custCamera = gameObj.AddComponent<Camera>();
		
		}

		// CopyFrom runs once here, so later changes to the main camera, apart from field of view,
		// are not mirrored.
		custCamera.CopyFrom(mainCam);

		custCamera.transform.parent = mainCam.transform;
		//set to disable by default, use OnPrecull to renderwith siloutte when drawing the Main camera scene
		custCamera.enabled = false;
		custCamera.clearFlags = CameraClearFlags.SolidColor;
		
		custCamera.backgroundColor = new Color(0,0,0,0);
		
		custCamera.renderingPath = RenderingPath.Forward;

		custCamera.depthTextureMode = DepthTextureMode.None;

		custCamera.cullingMask= cullingMasks;

	}

	//release rt from the pool and dereference them
	void	ReleaseTempRTs()
	{
		foreach (RtInfo rtI in rtInfo) {
			if (rtI.tex != null) {
				RenderTexture.ReleaseTemporary (rtI.tex);
				rtI.tex = null;
			}
		}
	}

	void GetTempRts () {

		custCamera.fieldOfView = mainCam.fieldOfView;

		for (int i = 0; i < rtInfo.Length; i++) {

			// Entry 0 needs a depth value above 0 to supply a usable depthBuffer.
			rtInfo[i].tex = RenderTexture.GetTemporary (Screen.width, Screen.height, rtInfo[i].depth, rtInfo[i].format);
			
			Shader.SetGlobalTexture(rtInfo[i].Id, rtInfo[i].tex);
			
			// An early return leaves the later buffers and rBDepth as they were in the previous
			// frame.
			if (rtInfo[i] == null || rtInfo[i].tex == null) return;
			
			ref RenderBuffer col = ref rBCol[i];
			col = rtInfo[i].tex.colorBuffer;
		}

		rBDepth = rtInfo[0].tex.depthBuffer;
	}

}
