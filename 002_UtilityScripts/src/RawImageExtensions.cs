using UnityEngine;
using UnityEngine.UI;

public static class RawImageExtensions
{
    /// <summary>
    /// Adjust the UV Rect of a RawImage so the displayed, centered part of its texture
    /// has the aspect ratio of a target RectTransform.
    /// Only the rawImage's uvRect is changed; the rectTransform dimentions are unchanged.
    /// </summary>
    /// <param name="rawImage">The RawImage to update.</param>
    /// <param name="rectTransform">The holding area.</param>
    public static void FitToRect(this RawImage rawImage, RectTransform rectTransform)
    {
        // Change the aspect ratio of the RawImage's UV Rect and thus, the img being displayed.

        // If the clippingRect is wider than it is high...
        if (rectTransform.rect.width > rectTransform.rect.height)
        {
            // Then clippigRect width is larger than height...
            // So we have (how much)? of the width and want to know how much of the height we have.
            float coveringHeight = rectTransform.rect.height / rectTransform.rect.width;  // How much of our height we have relative to full 1 from width.
                                                                                          // So in practical terms:
                                                                                          //    = .5 means half (div by 2).
                                                                                          //    = .25 quarter (div by 4).
                                                                                          // Those becomes distances form mid point.
                                                                                          //    = .25 means .25 away from us center, .5 away from top.
            float heightMinSrc = 0.5f - coveringHeight / 2.0f;
            // Full width is shown and the height is cropped evenly above and below.
            rawImage.uvRect = new Rect(0, heightMinSrc, 1, coveringHeight);
        }
        else
        {
            // clippingRect height is larger than width...
            // The max possible height, ie. the entire height, is mapped to 1 (units), so
            // now determine the ratio of our width/height with that... and the rest is the same as above.
            float coveringWidth = rectTransform.rect.width / rectTransform.rect.height;
            // Example: 100 wide and 200 high gives width 0.5 starting at 0.25; a square rect shows
            // the whole texture.
            float widthMinSrc = 0.5f - coveringWidth / 2.0f;
            rawImage.uvRect = new Rect(widthMinSrc, 0, coveringWidth, 1);
        }
    }
}
