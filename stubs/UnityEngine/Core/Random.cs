// Part of the engine stand-in: UnityEngine.Random, one seeded generator for the whole game (xorshift128, as the engine).
using System;

namespace UnityEngine
{
	/// <summary>
	/// One xorshift128 state serves the whole game. It is seeded from the tick count before first
	/// use and seeded again whenever seed is set.
	/// </summary>
	public static class Random
	{
		static uint ms_x, ms_y, ms_z, ms_w;
		static int ms_seed;

		static Random()
		{
			InitState(Environment.TickCount);
		}

		static void InitState(int seed)
		{
			ms_seed = seed;
			unchecked
			{
				ms_x = (uint)seed;
				ms_y = ms_x * 1812433253u + 1u;
				ms_z = ms_y * 1812433253u + 1u;
				ms_w = ms_z * 1812433253u + 1u;
			}
		}

		public static int seed
		{
			get { return ms_seed; }
			set { InitState(value); }
		}

		static uint Next()
		{
			uint t = ms_x ^ (ms_x << 11);
			ms_x = ms_y;
			ms_y = ms_z;
			ms_z = ms_w;
			return ms_w = ms_w ^ (ms_w >> 19) ^ t ^ (t >> 8);
		}

		// In [0, 1], both ends included.
		public static float value => (Next() & 0x7FFFFF) / 8388607f;

		public static float Range(float min, float max) => min + (max - min) * value;

		// In [min, max), or min when the range is empty.
		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			return min + (int)(Next() % (uint)(max - min));
		}

		public static float RandomRange(float min, float max) => Range(min, max);

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI);
				float r = (float)Math.Sqrt(1f - z * z);
				return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
			}
		}

		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);

		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = Range(0f, 2f * Mathf.PI), r = (float)Math.Sqrt(value);
				return new Vector2(r * (float)Math.Cos(a), r * (float)Math.Sin(a));
			}
		}

		public static Quaternion rotationUniform
		{
			get
			{
				float u1 = value, u2 = Range(0f, 2f * Mathf.PI), u3 = Range(0f, 2f * Mathf.PI);
				float a = (float)Math.Sqrt(1f - u1), b = (float)Math.Sqrt(u1);
				return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
			}
		}
	}
}
