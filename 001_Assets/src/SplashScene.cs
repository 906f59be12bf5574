/*
 * Keeps a camera rendering into a pooled temporary render texture sized by OutputDimensions.
 * Update rebuilds the texture whenever the camera has none or it is not created, and setting
 * OutputDimensions rebuilds it at once.
 */
using UnityEngine;

public class SplashScene : MonoBehaviour {

    public Camera m_OutputCamera;

    [Tooltip("Output texture dimensions")]
    public Vector2 m_OutputDimensions;

    [Tooltip("Output texture depth")]
    public int m_TextureDepth = 24;

    [Tooltip("Output texture depth")]
    public RenderTextureFormat m_TextureFormat = RenderTextureFormat.DefaultHDR;

    public Vector2 OutputDimensions {
        get
        {
            return m_OutputDimensions;
        }
        set
        {
            m_OutputDimensions = value;
            OnOutputDimensionsChanged();
        }
    }
    protected void OnOutputDimensionsChanged()
    {
        RecreateOutputTexture();
    }
    void RecreateOutputTexture()
    {
        Debug.Log( "Recreating render texture" );
        // Releasing first keeps each rebuild from leaking the previous temporary texture.
        ReleaseRenderTexture();
        if( m_OutputCamera != null ) {
            m_OutputCamera.targetTexture = GetRenderTexture();
        }
    }
    public RenderTexture GetRenderTexture()
    {
        var dimensions = OutputDimensions;
        // Fractional dimensions are truncated, so 640.7 by 480.2 yields 640 by 480.
        return RenderTexture.GetTemporary( (int)dimensions.x, (int)OutputDimensions.y, m_TextureDepth, m_TextureFormat );
    }
    public RenderTexture OutputTexture {
        get {
            return m_OutputCamera == null ? null : m_OutputCamera.targetTexture;
        }
    }
    #region Unity Methods
    void Awake()
    {
        if( m_OutputCamera != null ) {
            // Clears any texture assigned beforehand so the first Update takes one from the pool.
            m_OutputCamera.targetTexture = null;
        }
    }
    void Update()
    {
        if( OutputTexture == null || !OutputTexture.IsCreated() ) {
            RecreateOutputTexture();
        }
    }
    void OnDestroy()
    {
        // Returns the last texture to the pool when this component goes away.
        ReleaseRenderTexture();
    }
    #endregion // Unity Methods
    #region Internal
    void ReleaseRenderTexture()
    {
        if( m_OutputCamera != null && m_OutputCamera.targetTexture != null ) {
            var texture = m_OutputCamera.targetTexture;
            // Detaching before release keeps the camera from rendering into a texture already back
            // in the pool.
            m_OutputCamera.targetTexture = null;
            RenderTexture.ReleaseTemporary( texture );
        }
    }
    #endregion // Internal
}
