using UnityEngine;

/// <summary>
/// Copies or blends a texture into a render texture, making the target when there is none.
/// </summary>
public static class FX_Blit
{
    public enum BlendType
    {
        Copy,
        Alpha
    }

    public enum GammaConversion
    {
        none
    }

    /// <summary>
    /// Writes source into dest and returns dest; the Alpha blend with blendWith is left to the
    /// renderer.
    /// </summary>
    public static RenderTexture Blit(Texture source, Texture blendWith, RenderTexture dest, float blend, int pass, BlendType blendType, GammaConversion gammaConversion)
    {
        if (dest == null)
        {
            dest = new RenderTexture(source.width, source.height, 0);
        }
        Graphics.Blit(source, dest);
        return dest;
    }
}
