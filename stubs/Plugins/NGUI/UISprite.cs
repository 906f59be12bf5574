// Stand-in for NGUI (a UI library): only what the game's world-space buttons and trackers use.
using UnityEngine;

/// <summary>
/// A sprite of the world-space button and tracker UI: which sprite of the atlas it shows, its tint,
/// draw order and how it is filled. Drawing itself is left to the renderer.
/// </summary>
public class UISprite : MonoBehaviour
{
    public enum Type
    {
        Simple,
        Filled
    }

    public enum FillDirection
    {
        Horizontal,
        Radial360
    }

    public string spriteName;
    public Color color = Color.white;
    public int depth;
    public Type type;
    public FillDirection fillDirection;

    [SerializeField]
    private float m_FillAmount = 1f;

    /// <summary>
    /// Part of the sprite shown when filled, 0 to 1.
    /// </summary>
    public float fillAmount
    {
        get { return m_FillAmount; }
        set { m_FillAmount = Mathf.Clamp01(value); }
    }
}
