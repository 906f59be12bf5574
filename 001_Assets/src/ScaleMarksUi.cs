/*
 * Applies the scale-mark encoding to a UI Image's colour, and it also runs in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[ExecuteInEditMode]
public class ScaleMarksUi : ScaleMarksBase
{
    /// <summary>
    /// Must be set in the inspector; RequireComponent does not assign it.
    /// </summary>
    public Image m_Image;

    public Image Image
    {
        get { return m_Image; }
    }

    protected override Color GetMaterialColor()
    {
        return Image.color;
    }

    protected override void SetMaterialColor(Color color)
    {
        Image.color = color;
    }

    protected override Material GetMaterial()
    {
        return Image.material;
    }
}
