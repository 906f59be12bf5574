using UnityEngine;

/// <summary>
/// Height and distance fog of the camera: its settings, which the lighting manager blends between
/// lighting setups. Drawing it is left to the renderer.
/// </summary>
public class GlobalFog5LivesC : MonoBehaviour
{
    public float startDistance = 200f;
    public float globalDensity = 1f;
    public float heightScale = 100f;
    public float height;
    public Color AmbientFogColor = Color.grey;
    public float threshhold = 0.5f;
    public float fogGlowIntensity = 1f;
    public float rainGlowIntensity = 1f;
}
