/*
 * Camera helpers that resize the viewport rect for an aspect ratio and scale the orthographic size
 * by how much of the viewport some bounds span.
 */
using UnityEngine;

public static class CameraExtensions
{
    public static void SetViewPortAspect(this Camera thisCamera, float aspectRatio)
    {
        float screenAspect = (float)Screen.height / Screen.width;

        // At 1920x1080 with aspectRatio 2 this is 1.125, which gives a rect width of 1.125 and a
        // height of 1.
        float windowaspect = aspectRatio * screenAspect;
        if (windowaspect > 1f)
        {
            thisCamera.rect = new Rect(thisCamera.rect.x, thisCamera.rect.y, windowaspect, 1f);
        }
        else
        {
            thisCamera.rect = new Rect(thisCamera.rect.x, thisCamera.rect.y, 1f, 1f / windowaspect);
        }
    }

    public static void SetOrthToFit(this Camera thisCamera, Bounds extents)
    {
        Vector3 p1 = thisCamera.WorldToViewportPoint(extents.min);
        Vector3 p2 = thisCamera.WorldToViewportPoint(extents.max);
        float difference = p2.y - p1.y;
        thisCamera.orthographicSize *= (difference);
    }
}
