// Part of the engine stand-in: lights and lens flares (plain: nothing is lit; the settings are kept).
namespace UnityEngine
{
	public enum LightType { Directional = 1, Point = 2 }
	public enum LightShadows { None, Hard, Soft }

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public LightShadows shadows { get; set; }
	}

	public sealed class LensFlare : Behaviour
	{
		public Color color { get; set; } = Color.white;
	}
}
