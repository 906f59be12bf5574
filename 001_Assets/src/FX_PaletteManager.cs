using System;
using UnityEngine;

/// <summary>
/// Colour palette of the neon lights; a NeonLight refers to its on and off colours by index.
/// </summary>
public class FX_PaletteManager : MonoBehaviour
{
    [Serializable]
    public class FxPalette
    {
        public Color baseColor = Color.white;
    }

    public FxPalette[] fxPalettes = new FxPalette[0];
}
