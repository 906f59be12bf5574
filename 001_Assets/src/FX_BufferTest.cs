/*
 * Shows one render texture from the custom camera renderer's rtInfo array on screen, using the
 * chosen channel's enum value as the material pass.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FX_BufferTest : ImageEffectBase
{
    public Fx_CustomCameraRender CustomCameraRender;

    public BufferChannel bufferChannel;
    public int bufferId = 0;

    public enum BufferChannel
    {
        RGB = 0,
        R = 1,
        G = 2,
        B = 3,
        A = 4, 
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Clamps bufferId into range. With three textures, 7 becomes 2 and -1 becomes 0.
        if (bufferId > CustomCameraRender.rtInfo.Length - 1)
        {
            bufferId = CustomCameraRender.rtInfo.Length - 1;
        }
        bufferId = Mathf.Max(0, bufferId);

        RenderTexture buffer = CustomCameraRender.rtInfo[bufferId].tex; 
        Graphics.Blit(buffer, destination, material, (int)bufferChannel);
    }
}
