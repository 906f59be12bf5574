/*
 * Applies a configurable screen distortion effect, also in edit mode. Each OnRenderImage builds
 * the material from the shader if needed, copies every inspector field into it and blits the frame
 * through pass 0. Without a shader the method returns without blitting. When captureJpeg is on,
 * each frame is also shrunk into a 32x32 pooled texture that the shader reads as _JpegCapture.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Fx_CameraDistortions : MonoBehaviour
{
	public Shader fXCameraDistortions;
	private Material fxCameraDistortionsMaterial;
	[Range(-0.25f,0.25f)]
	public float _RasterSkew;

	[Range(0f,1f)]
	public float _RasterStrength;

	public float _RasterHeight = 4f;

	[Range(-2f,2f)]
	public float _HorizontalSkewStrength;

	[Range(0f,1f)]
	public float _HorizontalSkewVSyncBlend = 1.0f;

	public float _HorizontalSkewVSyncShift;

	public float _HorizontalHold;


	[Range(-1f,50f)]
	public float _VHoldSquash = 1f;

	public float _VHold;

	[Range(0f,1f)]
	public float _Jpeg;

	private RenderTexture _JpegCapture;

	public bool captureJpeg;

	public Vector2 _JpegScale = new Vector2(0.05f,0.05f);

	public Vector2 _JpegOffset  = new Vector2(1,1);

	public Vector4 _ColorShift = Vector2.zero;

	[Range(0f,10f)]
	public float _ColorMidpoint = 1;

	public Color _TintColorHigh = new Color(0.5f,0.5f,0.5f,0.3f);
	public Color _TintColorLow = new Color(0.5f,0.5f,0.5f,0.3f);
	
	[Range(0f,2f)]
	public float _EdgeStrength;
	
	[Range(0.05f,16f)]
	public float _EdgeFalloff = 0.1f;
	
	[Range(0f,2f)]
	public float _VignetteStrength;
	
	[Range(0.05f,16f)]
	public float _VignetteFalloff = 0.1f;
	
	public Color _TintColorVignette = Color.black;

	
	public Texture2D _JpegDistortion;
	
	public Texture2D _TVEffects;

	void Start ()
	{ 
	
	}
	
	// Called by the camera to apply the image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		// Building the material on demand means a shader assigned after start-up is picked up on
		// the next frame.
		setUpFXPing();
		
		if (fxCameraDistortionsMaterial == null) {
			return;
		}

		// _JpegCapture is only set while capturing; once captureJpeg is turned off the material
		// keeps whatever texture it was last given.
		if (captureJpeg) {
			stuckJpeg(source);
			fxCameraDistortionsMaterial.SetTexture("_JpegCapture", _JpegCapture);
		}

		
		fxCameraDistortionsMaterial.SetTexture("_JpegDistortion", _JpegDistortion);
		fxCameraDistortionsMaterial.SetTexture("_TVEffects",_TVEffects);
		
		fxCameraDistortionsMaterial.SetFloat("_HorizontalSkewStrength",_HorizontalSkewStrength);
		fxCameraDistortionsMaterial.SetFloat("_HorizontalSkewVSyncBlend",_HorizontalSkewVSyncBlend);
		fxCameraDistortionsMaterial.SetFloat("_HorizontalSkewVSyncShift",_HorizontalSkewVSyncShift);

		fxCameraDistortionsMaterial.SetFloat("_HorizontalHold",_HorizontalHold);
		
		
		// Edge and vignette strengths are sent inverted, so a strength of 0.25 arrives as 0.75 and
		// 0 arrives as 1.
		fxCameraDistortionsMaterial.SetFloat("_EdgeStrength",1f - _EdgeStrength);
		fxCameraDistortionsMaterial.SetFloat("_EdgeFalloff",_EdgeFalloff);
		
		fxCameraDistortionsMaterial.SetFloat("_VignetteStrength",1f - _VignetteStrength);
		fxCameraDistortionsMaterial.SetFloat("_VignetteFalloff",_VignetteFalloff);
		fxCameraDistortionsMaterial.SetColor("_TintColorVignette",_TintColorVignette);

		fxCameraDistortionsMaterial.SetFloat("_RasterHeight", _RasterHeight);
		fxCameraDistortionsMaterial.SetFloat("_RasterStrength", _RasterStrength);
		fxCameraDistortionsMaterial.SetFloat("_RasterSkew", _RasterSkew);
		
		fxCameraDistortionsMaterial.SetFloat("_VHold",_VHold);
		fxCameraDistortionsMaterial.SetFloat("_VHoldSquash",_VHoldSquash);
		
		fxCameraDistortionsMaterial.SetFloat("_Jpeg",_Jpeg);
		fxCameraDistortionsMaterial.SetTextureScale("_JpegDistortion",_JpegScale);
		fxCameraDistortionsMaterial.SetTextureOffset("_JpegDistortion",_JpegOffset);
		
		fxCameraDistortionsMaterial.SetFloat("_ColorMidpoint",_ColorMidpoint);
		// Tints are doubled per channel, so the default 0.5 grey with 0.3 alpha arrives as 1,1,1
		// with alpha 0.6, letting the inspector's 0 to 1 range reach 2.
		fxCameraDistortionsMaterial.SetColor("_TintColorLow",_TintColorLow*new Color(2,2,2,2));
		fxCameraDistortionsMaterial.SetColor("_TintColorHigh",_TintColorHigh*new Color(2,2,2,2));

		// The Vector2.zero default widens to a Vector4 of four zeros.
		fxCameraDistortionsMaterial.SetVector("_ColorShift", new Vector4(_ColorShift.x,_ColorShift.y,_ColorShift.z,_ColorShift.w));

		Graphics.Blit(source, destination, fxCameraDistortionsMaterial, 0);
	}
	
	private void setUpFXPing() {

		if (fxCameraDistortionsMaterial == null && fXCameraDistortions != null) {

			fxCameraDistortionsMaterial = new Material(fXCameraDistortions);

		}
		

	}

	/// <summary>
	/// Returns the previous capture to the pool before taking a fresh 32x32 one, so only one
	/// capture is held at a time; the blit then scales the whole frame down into it.
	/// </summary>
	private void stuckJpeg (RenderTexture source) {
	
		if (_JpegCapture){
			RenderTexture.ReleaseTemporary(_JpegCapture);
			_JpegCapture = RenderTexture.GetTemporary(32,32,0, RenderTextureFormat.Default);
			} else {
			_JpegCapture = RenderTexture.GetTemporary(32,32,0, RenderTextureFormat.Default);
			
		}
		Graphics.Blit(source, _JpegCapture);
		}

}
