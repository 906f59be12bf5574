/*
 * Runs pass 0 of a material built from xrayBlitShader over the opaque image while the sibling
 * Fx_Ping is disabled, and copies the image unchanged otherwise or when no Fx_Ping is found.
 */
using UnityEngine;

public class FX_XrayCombined : MonoBehaviour {

	[HideInInspector]
	public Camera mainCam;

	private Fx_Ping m_Ping;
	[HideInInspector]
	public Material xRayBlitMaterial;
	public Shader xrayBlitShader;
	void Start() {
		
		initialise();
		
		
		
		
	}

	[ImageEffectOpaque]
	void OnRenderImage(RenderTexture source, RenderTexture destination) {
		if (m_Ping!=null && !m_Ping.enabled) {
			Graphics.Blit(source, destination, xRayBlitMaterial,0);
		} else {
			Graphics.Blit(source, destination);
		}
	}

	void initialise ()
	{
		if (xrayBlitShader != null) {
			xRayBlitMaterial = new Material(xrayBlitShader);
		}


		m_Ping = GetComponent<Fx_Ping>();
		
		
	}
}
