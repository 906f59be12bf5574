// Part of the engine stand-in: UnityEngine.CanvasGroup; interactable is honoured by the Selectables below it.
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		float m_Alpha = 1f;
		bool m_Interactable = true;
		bool m_BlocksRaycasts = true;
		bool m_IgnoreParentGroups;

		public float alpha
		{
			get { return m_Alpha; }
			set { m_Alpha = Mathf.Clamp01(value); }
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public bool blocksRaycasts
		{
			get { return m_BlocksRaycasts; }
			set { m_BlocksRaycasts = value; }
		}

		public bool ignoreParentGroups
		{
			get { return m_IgnoreParentGroups; }
			set { m_IgnoreParentGroups = value; }
		}
	}
}
