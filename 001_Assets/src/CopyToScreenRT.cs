/*
 * When the camera uses the deferred lighting path, records the render target that is active just
 * before rendering. In the image-effect stage it copies the camera's source image into that
 * target, but only if the formats match.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CopyToScreenRT : MonoBehaviour
{
    private RenderTexture activeRT;

    private void OnPreRender()
    {
        if (GetComponent<Camera>().actualRenderingPath != RenderingPath.DeferredLighting)
        {
            // Clearing the stored target makes OnRenderImage skip the extra copy on any other
            // rendering path.
            activeRT = null;
            return;
        }
        activeRT = RenderTexture.active;
    }

    private void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        if (GetComponent<Camera>().actualRenderingPath == RenderingPath.DeferredLighting && activeRT)
        {
            if (src.format == activeRT.format)
            {
                Graphics.Blit(src, activeRT);
            }
            else
            {
                Debug.LogWarning("Cant resolve texture, because of different formats!");
            }
        }
        // Runs in every case, so the normal image chain is unaffected by the extra copy.
        Graphics.Blit(src, dest);
    }
}
