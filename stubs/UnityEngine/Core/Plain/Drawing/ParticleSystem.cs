// Part of the engine stand-in: ParticleSystem (plain: no particles are made; playing ends at once).
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public bool isPlaying => false;
		public int particleCount => 0;
		public float time { get; set; }
		public bool loop { get; set; } = true;
		public bool enableEmission { get; set; } = true;

		public void Play() { }
		public void Play(bool withChildren) { }
		public void Stop() { }
		public void Clear() { }
		public void Clear(bool withChildren) { }
	}
}
