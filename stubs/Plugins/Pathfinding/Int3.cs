// Stand-in for A* Pathfinding Project: a position in whole thousandths of a world unit.
using UnityEngine;

namespace Pathfinding
{
	public struct Int3
	{
		public const int Precision = 1000;

		public int x;
		public int y;
		public int z;

		public Int3(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static explicit operator Int3(Vector3 v)
		{
			return new Int3(Mathf.RoundToInt(v.x * Precision), Mathf.RoundToInt(v.y * Precision), Mathf.RoundToInt(v.z * Precision));
		}
	}
}
