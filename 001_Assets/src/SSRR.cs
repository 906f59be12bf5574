/*
 * Runs a multi-pass screen-space reflection image effect on the camera this component sits on.
 * Awake allocates six render textures: three sized from the screen rounded up to a power of two
 * and then halved or quartered, and three at full screen size. On each OnRenderImage, setUpSSRR
 * creates the material on first use and uploads camera matrices and frustum corners. The method
 * then binds every buffer and runs numbered shader passes in a fixed order, each writing a buffer
 * that later passes read. It ends with a blit of source to destination.
 */
using UnityEngine;
[ExecuteInEditMode]
public class SSRR : MonoBehaviour
{
    public SSRRMode sSRRMode = SSRRMode.SSRR;
    public Shader sSRRShader;
    private Material sSRRMaterial;
    private RenderTexture _UVFBBuffer;
    private RenderTexture _ColorBufferA;
    private RenderTexture _ColorBufferB;
    private RenderTexture _CustomColorDepthbuffer;
    private RenderTexture _CustomNormalSpecbuffer;
    private RenderTexture _CustomColorDepthDeltabuffer;

    //Camera Settings
    private float CAMERA_NEAR = 0.5f;
    private float CAMERA_FAR = 50.0f;
    private float CAMERA_FOV = 60.0f;
    private float CAMERA_ASPECT_RATIO = 1.333333f;
    public float SampleScaler=1;
    public float _globalReflectionContrast = 1;
    public float _globalReflectionBrightness = .5f;
    public Texture _Jitter;
    public Cubemap _GlobalCubemap;

    public float _nrmBlurrToll =.01f;

    
    /// <summary>
    /// Doubles from 1 until the value is not below targetValue. For example 1920 gives 2048 and
    /// 1080 gives 2048, and any target of 1 or less gives 1.
    /// </summary>
    private int ClosestPowerOfTwo(int targetValue)
    {
        var p2 = 1;
        while (p2 < targetValue)
        {
            p2 = p2 + p2;
        }
        return p2;
    }
    #region Mono Methods
    void Awake()
    {
        int screenx = Screen.width;
        int screeny =Screen.height;
        // At 1920x1080 the color-depth and normal-spec buffers are 1024x1024 and the delta buffer
        // is 512x512, whatever the screen's aspect ratio.
        _CustomColorDepthbuffer = new RenderTexture((ClosestPowerOfTwo(Screen.width)/2), (ClosestPowerOfTwo(Screen.height))/2,0, RenderTextureFormat.ARGBHalf);
        _CustomNormalSpecbuffer = new RenderTexture((ClosestPowerOfTwo(Screen.width) / 2) , (ClosestPowerOfTwo(Screen.height)) /2, 0, RenderTextureFormat.ARGBFloat);

        _CustomColorDepthDeltabuffer = new RenderTexture((ClosestPowerOfTwo(Screen.width) / 4), (ClosestPowerOfTwo(Screen.height)) / 4, 0, RenderTextureFormat.RGHalf);
        // Only the two half-size buffers get mipmaps; the quarter-size delta buffer has none.
        _CustomColorDepthbuffer.useMipMap = true;
        _CustomNormalSpecbuffer.useMipMap = true;
        _CustomColorDepthbuffer.filterMode = FilterMode.Point;
        _CustomNormalSpecbuffer.filterMode = FilterMode.Trilinear;
        _CustomColorDepthDeltabuffer.filterMode = FilterMode.Point;
        _CustomColorDepthbuffer.Create();
        _CustomNormalSpecbuffer.Create();
        _CustomColorDepthDeltabuffer.Create();




        // These full-resolution buffers take the screen size read at Awake and are created only
        // here.
        _ColorBufferA = new RenderTexture(screenx, screeny, 0, RenderTextureFormat.ARGBFloat);
        _ColorBufferB = new RenderTexture(screenx, screeny, 0, RenderTextureFormat.ARGBFloat);
        _UVFBBuffer = new RenderTexture(screenx, screeny, 0, RenderTextureFormat.ARGBHalf);
        _UVFBBuffer.filterMode = FilterMode.Point;
        _ColorBufferA.Create();
        _ColorBufferB.Create();
        _UVFBBuffer.Create();
        _CustomColorDepthDeltabuffer.Create();
    }
    /// <summary>
    /// ImageEffectOpaque makes Unity run this effect after opaque geometry and before transparent
    /// objects are drawn.
    /// </summary>
    [ImageEffectOpaque]
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        setUpSSRR();
        sSRRMaterial.SetTexture("_ColorBufferA", _ColorBufferA);
        sSRRMaterial.SetTexture("_ColorBufferB", _ColorBufferB);
        sSRRMaterial.SetTexture("_GlobalCubemap", _GlobalCubemap);
        sSRRMaterial.SetTexture("_UVFBBuffer", _UVFBBuffer);
        sSRRMaterial.SetFloat("_globalReflectionContrast", _globalReflectionContrast);
        sSRRMaterial.SetFloat("_globalReflectionBrightness", _globalReflectionBrightness);
        sSRRMaterial.SetFloat("_nrmBlurrToll", _nrmBlurrToll);
        sSRRMaterial.SetTexture("_CustomColorDepthbuffer", _CustomColorDepthbuffer);
        sSRRMaterial.SetTexture("_CustomNormalSpecbuffer", _CustomNormalSpecbuffer);
        sSRRMaterial.SetTexture("_CustomColorDepthDeltabuffer", _CustomColorDepthDeltabuffer);
      

      
        // Passes 14 and 15 take no source texture and fill the color-depth and normal-spec
        // buffers. Pass 16 then reduces color-depth into the quarter-size delta buffer, so it must
        // run after pass 14.
        Graphics.Blit(null, _CustomColorDepthbuffer, sSRRMaterial, 14);
        Graphics.Blit(null, _CustomNormalSpecbuffer, sSRRMaterial, 15);



 

        Graphics.Blit(_CustomColorDepthbuffer, _CustomColorDepthDeltabuffer, sSRRMaterial, 16);
      

        // The mode's enum value is used directly as the pass index, so SSRRMode.SSRR selects pass
        // 3.
        Graphics.Blit(null, _UVFBBuffer, sSRRMaterial, (int)sSRRMode);



        // Passes 10 and 11 seed both color buffers from source. Pass 8 then writes B into A, and
        // pass 7 writes that A back into B, so each pass reads the other's latest output.
        Graphics.Blit(source, _ColorBufferA, sSRRMaterial, 10);
        Graphics.Blit(source, _ColorBufferB, sSRRMaterial, 11);


        Graphics.Blit(_ColorBufferB, _ColorBufferA, sSRRMaterial, 8);
        Graphics.Blit(_ColorBufferA, _ColorBufferB, sSRRMaterial, 7);


  

        // Pass 9 composites source into destination, reading the buffers already bound as material
        // textures.
        Graphics.Blit(source, destination, sSRRMaterial, 9);

        
    }
    #endregion
    #region Custom methods
    /// <summary>
    /// Called every frame before any pass, so camera changes reach the shader on the same frame.
    /// </summary>
    void setUpSSRR()
    {
        if (sSRRMaterial == null)
        {
            sSRRMaterial = new Material(sSRRShader);
        }
        CAMERA_NEAR= this.GetComponent<Camera>().nearClipPlane;
        CAMERA_FAR = this.GetComponent<Camera>().farClipPlane;
        CAMERA_FOV = this.GetComponent<Camera>().fieldOfView;
        CAMERA_ASPECT_RATIO = this.GetComponent<Camera>().aspect;

        Matrix4x4 frustumCorners = Matrix4x4.identity;

        // Half the vertical FOV's tangent times near gives the near plane's half-height, and times
        // aspect its half-width.
        float fovWHalf = CAMERA_FOV * 0.5f;

        Vector3 toRight = this.GetComponent<Camera>().transform.right * CAMERA_NEAR * Mathf.Tan(fovWHalf * Mathf.Deg2Rad) * CAMERA_ASPECT_RATIO;
        Vector3 toTop = this.GetComponent<Camera>().transform.up * CAMERA_NEAR * Mathf.Tan(fovWHalf * Mathf.Deg2Rad);

        Vector3 topLeft = (this.GetComponent<Camera>().transform.forward * CAMERA_NEAR - toRight + toTop);
        // Every corner ray is normalized and scaled to the top-left ray's length times far/near.
        // With near 0.5 and far 50 that factor is 100, giving four rays of equal length. By
        // symmetry that length matches each corner's distance to the far plane.
        float CAMERA_SCALE = topLeft.magnitude * CAMERA_FAR / CAMERA_NEAR;

        topLeft.Normalize();
        topLeft *= CAMERA_SCALE;

        Vector3 topRight = (this.GetComponent<Camera>().transform.forward * CAMERA_NEAR + toRight + toTop);
        topRight.Normalize();
        topRight *= CAMERA_SCALE;

        Vector3 bottomRight = (this.GetComponent<Camera>().transform.forward * CAMERA_NEAR + toRight - toTop);
        bottomRight.Normalize();
        bottomRight *= CAMERA_SCALE;

        Vector3 bottomLeft = (this.GetComponent<Camera>().transform.forward * CAMERA_NEAR - toRight - toTop);
        bottomLeft.Normalize();
        bottomLeft *= CAMERA_SCALE;

        // Rows are ordered top-left, top-right, bottom-right, bottom-left.
        frustumCorners.SetRow(0, topLeft);
        frustumCorners.SetRow(1, topRight);
        frustumCorners.SetRow(2, bottomRight);
        frustumCorners.SetRow(3, bottomLeft);

        sSRRMaterial.SetMatrix("_FrustumCornersWS", frustumCorners);
        sSRRMaterial.SetVector("_CameraWS", this.GetComponent<Camera>().transform.position);

        sSRRMaterial.SetTexture("_Jitter", _Jitter);


        // Projection times worldToCamera maps world space to clip space; the reverse product would
        // give a different matrix.
        sSRRMaterial.SetMatrix("_ViewProjectionMatrix", this.GetComponent<Camera>().projectionMatrix * this.GetComponent<Camera>().worldToCameraMatrix);


        sSRRMaterial.SetMatrix("_ViewMatrix", this.GetComponent<Camera>().worldToCameraMatrix);
        sSRRMaterial.SetMatrix("_ProjectionMatrix", this.GetComponent<Camera>().projectionMatrix);

        // Receives the inverse of worldToCamera, which is the camera-to-world matrix, with no
        // transpose.
        sSRRMaterial.SetMatrix("_WorldToCamera_IT", this.GetComponent<Camera>().worldToCameraMatrix.inverse);
        sSRRMaterial.SetFloat("_SampleScaler", SampleScaler);

    }
    #endregion
    /// <summary>
    /// Each value doubles as a shader pass index in OnRenderImage.
    /// </summary>
    public enum SSRRMode
    {
        SSRR = 3
    }
}
