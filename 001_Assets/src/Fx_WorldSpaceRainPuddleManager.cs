/*
 * Drives global shader values for a world-space rain and puddle effect. Start caches the animated
 * texture counts and sets the mask texture. Each Update picks the current top and side texture
 * frames from time and publishes tiling, blend, mask and material settings as packed global
 * vectors. Because the values are global, every material reading these names shares one setting.
 */
using UnityEngine;

////////////////////////////////////
//
// Fx_WorldSpaceRainPuddle
//
///////////////////////////////////
[ExecuteInEditMode]
public class Fx_WorldSpaceRainPuddleManager : MonoBehaviour
{
	[Header("Animated Textures")]
	public Texture2D[] effectTopTextures;
	public Texture2D[] effectSideTextures;
	private int effectTopTexArrayLength;
	private int effectSideTexArrayLength;
	public float effectTopAnimationSpeed = 16.0f;
	public float effectSideAnimationSpeed = 16.0f;
	public float effectTileScale = 1.0f;
	[Header("Animated Blends and influence")]
	[Range(0.0f, 1.0f)]
	public float effectNrmBlend = 1.0f;
	[Range(0.0f, 1.0f)]
	public float effectRefractionAndBumpStrength = 0.1f;
	[Range(0.0f, 1.0f)]
	public float directSpecIntensity = 0.0f;

	[Header("Water physical properties, (R)Metallics (G)AO (B)Spec (A)Roughness")]
	public Color effectAlloyMaterialProperties = new Color(0.2f, 1.0f, 0.5f, 0.5f);
	[Range(0.0f, 1.0f)]
	public float porosityFactor = 0.2f;

	[Header("Mask General")]
	public Texture2D maskTexture;
	[Range(-1.0f, 1.0f)]
	public float maskShift = 0;

	public Vector3 maskTileNoiseFrequency = new Vector3(2.5f, 3.0f, 2.0f);
	public float maskTileScale = 80;

	[Header("Mask Top")]
	[Range(0.0f, 16.0f)]
	public float maskTopStrength = 1.0f;
	[Range(0.0f, 16.0f)]
	public float maskTopDetailStrength = 1.0f;

	[Range(0.0f, 16.0f)]
	[Header("Mask Side")]
	public float maskSideStrength = 0.5f;
	[Range(0.0f, 16.0f)]
	public float maskSideDetailStrength = 0.5f;

	void Start()
	{
		// Lengths are cached once and Update indexes by them, so each array needs at least one
		// texture, and resizing it later needs Start to run again.
		effectTopTexArrayLength = effectTopTextures.Length;
		effectSideTexArrayLength = effectSideTextures.Length;

		Shader.SetGlobalTexture("_Mask", maskTexture);

	}

	void Update()
	{
		effectNrmBlend = Mathf.Clamp01(effectNrmBlend);

		int currentEffectTopFrame = calcFrame(effectTopTexArrayLength, effectTopAnimationSpeed);
		Shader.SetGlobalTexture("_EffectTop", effectTopTextures[currentEffectTopFrame]);

		int currentEffectSideFrame = calcFrame(effectSideTexArrayLength, effectSideAnimationSpeed);
		Shader.SetGlobalTexture("_EffectSide", effectSideTextures[currentEffectSideFrame]);

		// Scaled by 0.001: a noise frequency of (2.5,3,2) becomes (0.0025,0.003,0.002), and a tile
		// scale of 80 becomes 0.08.
		Vector3 maskTileSizeAndFreq = maskTileNoiseFrequency * 0.001f;
		float maskTileScaleScaled = maskTileScale * 0.001f;

		// Packs four settings into one vector; the shader must read the components in this order:
		// tile scale, normal blend, refraction and bump strength, mask shift.
		Shader.SetGlobalVector("_RainPuddleGlobals", new Vector4(effectTileScale, effectNrmBlend, effectRefractionAndBumpStrength, maskShift));
		Shader.SetGlobalVector("_RainPuddleGlobals2", new Vector4(maskTileSizeAndFreq.x, maskTileSizeAndFreq.y, maskTileSizeAndFreq.z, maskTileScaleScaled));
		Shader.SetGlobalColor("_RainPuddleGlobals3", effectAlloyMaterialProperties);

		Shader.SetGlobalVector("_RainPuddleGlobals4", new Vector4(maskTopStrength, maskSideStrength, maskTopDetailStrength, maskSideDetailStrength));
		// Sent inverted: porosity 0.2 goes to the shader as 0.8.
		Shader.SetGlobalFloat("_RainPuddlePorosityFactor", 1.0f - Mathf.Clamp01(porosityFactor));

		Shader.SetGlobalFloat("_RainPuddleDirectSpecIntensity", directSpecIntensity);
	}

	int calcFrame(int length, float speed)
	{
		// frame counts whole loops through the array, and its fractional part times length gives
		// the index: with length 4, speed 16 and Time.time 1.1, frame = 17.61 / 4 = 4.4025, 0.4025
		// × 4 = 1.61, index 1; speed is thus frames per second, and the result stays within
		// 0..length-1.
		float frame = (((Time.time * speed) + 0.01f) / length);
		return Mathf.FloorToInt(length * (frame - Mathf.Floor(frame)));
	}
}
