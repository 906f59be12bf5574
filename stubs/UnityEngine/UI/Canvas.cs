// Part of the engine stand-in: UnityEngine.Canvas, the root of a drawn UI; the settings are held, drawing is plain.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		RenderMode m_RenderMode;
		Camera m_WorldCamera;
		bool m_OverrideSorting;

		public RenderMode renderMode
		{
			get { return m_RenderMode; }
			set { m_RenderMode = value; }
		}

		public Camera worldCamera
		{
			get { return m_WorldCamera; }
			set { m_WorldCamera = value; }
		}

		public bool overrideSorting
		{
			get { return m_OverrideSorting; }
			set { m_OverrideSorting = value; }
		}

		// Brings the layout up to date at once; layout is plain, so there is nothing to do.
		public static void ForceUpdateCanvases()
		{
		}
	}
}
