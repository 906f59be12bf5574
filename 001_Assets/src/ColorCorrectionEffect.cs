/*
 * Post-processes the camera image: each rendered frame is blitted through the inherited material
 * after textureRamp is bound to its _RampTex property.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Color Adjustments/Color Correction (Ramp)")]
public class ColorCorrectionEffect : ImageEffectBase
{
    public Texture  textureRamp;

    #region private custom funcs
    // Called by the camera to apply the image effect
    void OnRenderImage (RenderTexture source, RenderTexture destination) {
        material.SetTexture ("_RampTex", textureRamp);
        Graphics.Blit (source, destination, material);
    }
    #endregion
}
