// Part of the engine stand-in: UnityEngine.Networking.NetworkSceneId, the id of a networked object
// placed in a scene rather than spawned. No object here is placed that way, so it is always empty.
namespace UnityEngine.Networking
{
	public struct NetworkSceneId
	{
		private readonly uint m_Value;

		public bool IsEmpty()
		{
			return m_Value == 0;
		}
	}
}
