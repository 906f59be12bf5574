/*
 * Applies the scale-mark encoding to a SpriteRenderer's colour; ExecuteInEditMode also runs the
 * encoding on enable in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(SpriteRenderer))]
public class ScaleMarksSpriteRenderer : ScaleMarksBase
{
    /// <summary>
    /// Must be set in the inspector; RequireComponent does not fill this field.
    /// </summary>
    public SpriteRenderer m_SpriteRenderer;

    public SpriteRenderer SpriteRenderer
    {
        get { return m_SpriteRenderer; }
    }

    protected override Color GetMaterialColor()
    {
        return SpriteRenderer.color;
    }

    protected override void SetMaterialColor(Color color)
    {
        SpriteRenderer.color = color;
    }

    protected override Material GetMaterial()
    {
        return SpriteRenderer.material;
    }
}
