/*
 * Encodes a segment count and a divider width into the RGB of a tint colour, keeping its alpha, so
 * the material can read them. Subclasses give access to the actual colour and material, and
 * encoding runs on enable and whenever Segments changes to a new value.
 */
using Assets.Scripts.ui.Tracker;
using UnityEngine;

public abstract class ScaleMarksBase : MonoBehaviour, IScaleMarks
{
    [Tooltip("Width of dividers as percentage of entire width")]
    public float m_Div = .01f;

    [Tooltip("Number of segments")]
    public float m_Segments = 10f;

    public float Segments
    {
        get
        {
            return m_Segments;
        }
        set
        {
            // Returns early when the value is unchanged, so the colour is not rewritten.
            if (m_Segments == value) return;
            m_Segments = value;
            EncodeWidthSegements();
        }
    }

    void OnEnable()
    {
        OnScaleMarksEnable();
    }

    protected virtual void OnScaleMarksEnable()
    {
        EncodeWidthSegements();
    }

    void EncodeWidthSegements()
    {
        Color origCol = GetMaterialColor();
        // m_Div 0.01 gives (int)2.55 = 2; Segments 10.5 gives integer part 10 for red and
        // (int)(0.5*255) = 127 for green.
        int encodeWidth = (int)(Mathf.Clamp01(m_Div) * 255.0f);
        int encodeSegments = (int)((Segments - (int)Segments) * 255.0f);
        // Each channel is rescaled by Utils.ScaleValue from the 0–255 range to 0–1 and passed
        // through Utils.ToColorSpace below.
        float w = Utils.ScaleValue((int)Segments, 0, 255, 0f, 1f, true);
        float s = Utils.ScaleValue(encodeSegments, 0, 255, 0f, 1f, true);
        float d = Utils.ScaleValue(encodeWidth, 0, 255, 0f, 1f, true);
        Color c = new Color(Utils.ToColorSpace(w), Utils.ToColorSpace(s), Utils.ToColorSpace(d), origCol.a);
        
        SetMaterialColor(c);
    }

    protected abstract Color GetMaterialColor();
    protected abstract void SetMaterialColor(Color color);
    protected abstract Material GetMaterial();
}
