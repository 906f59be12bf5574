/*
 * Publishes a cubemap, its exposure boost and a 256x16 texture as global shader values on Start
 * and again each frame, so inspector edits made at run time reach every shader.
 */
using UnityEngine;

public class Fx_AlloyGlobalCubeMapProperties : MonoBehaviour {
	public Cubemap _CubeGlobal;

	private RenderTexture m_RSMGlobal;
	[Header("RSM Debug")]
	public bool overrideRSM;
	public Texture overrideRSMTex;
	
	/// <summary>
	/// Creates a linear, clamped texture without mipmaps on first read; assigning null makes the
	/// next read create a new one.
	/// </summary>
	public RenderTexture _RSMGlobal {
		get {
			if (m_RSMGlobal == null) {

				m_RSMGlobal = new RenderTexture(256,16, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
				m_RSMGlobal.useMipMap= false;
				m_RSMGlobal.generateMips = false;
				m_RSMGlobal.wrapMode = TextureWrapMode.Clamp;
			}
			return m_RSMGlobal;
		}
		set
		{ 
			m_RSMGlobal = value;
		}
	}

	[Range(2f,6f)]
	public float _CubeGlobalIntensity = 2f;

	// Use this for initialization
	void Start () {
		Shader.SetGlobalTexture("_CubeGlobal", _CubeGlobal);

		Shader.SetGlobalFloat("_CubeGlobalExposureBoost", (_CubeGlobalIntensity));

		Shader.SetGlobalTexture("_RSMGlobal", _RSMGlobal);
	}
	
	// Update is called once per frame
	void Update () {
		Shader.SetGlobalTexture("_CubeGlobal", _CubeGlobal);
		
		Shader.SetGlobalFloat("_CubeGlobalExposureBoost", (_CubeGlobalIntensity));

		// While overrideRSM is set, the debug texture is published instead, and the lazily built
		// texture is left untouched.
		if (overrideRSM) {

			Shader.SetGlobalTexture("_RSMGlobal", overrideRSMTex);
		} else {
			Shader.SetGlobalTexture("_RSMGlobal", _RSMGlobal);
		}
	}

}
