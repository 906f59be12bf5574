/*
 * Composites the x-ray pass onto this camera's opaque image. When the sibling Fx_Ping is disabled
 * and the child FX_XrayCamera holds both of its textures, pass 1 of a shader-built material draws
 * the frame; in every other case the image is copied unchanged.
 */
using UnityEngine;

public class FX_Xray : MonoBehaviour {

	FX_XrayCamera m_XrayCamera;

	[HideInInspector]
	private Fx_Ping m_Ping;
	
	public Material xrayCameraMaterial;
	public Shader xrayCameraShader;

	public float XrayDepthBias;
	
	Camera xyrayBlitCam;
	// Use this for initialization
	void Start () {
		m_XrayCamera = GetComponentInChildren<FX_XrayCamera>();
		// The material is always rebuilt from the shader here, which replaces any material set in
		// the inspector.
		xrayCameraMaterial = new Material(xrayCameraShader);

		xyrayBlitCam = GetComponent<Camera>();

		m_Ping = GetComponent<Fx_Ping>();

	}
	
	// Update is called once per frame
	void Update () {

	}
	[ImageEffectOpaque]
	void OnRenderImage(RenderTexture source, RenderTexture destination)	{


		if (m_XrayCamera!=null && xrayCameraMaterial!=null && m_Ping!=null) {
			if (!m_Ping.enabled) {
				if (m_XrayCamera.xRayCameraDepthtexture!=null && m_XrayCamera.xRayCameraRendertexture!=null) {

					// The bias is divided by the far clip plane, so a bias of 5 with a far plane
					// of 1000 reaches the shader as 0.005.
					xrayCameraMaterial.SetFloat("_XrayDepthBias",XrayDepthBias * (1/xyrayBlitCam.farClipPlane));

						// Blit below gets null as its source, so the camera image is bound to
						// _MainTex by hand here.
						xrayCameraMaterial.SetTexture("_MainTex", source);
				Graphics.Blit(null, destination, xrayCameraMaterial, 1);
				} else {
					Graphics.Blit(source, destination);
				}
		} else {
				Graphics.Blit(source, destination);
		}

		} else {
			Graphics.Blit(source, destination);
		}
	}
}
