using UnityEngine;

public class OnStart : MonoBehaviour {

		
		public bool m_EnableRenderer = true;
		public bool m_DisableRenderer = false;
		public bool m_RemoveRenderer = false;
		public bool m_RemoveMeshFilter = false;

		/// <summary>
		/// Flags run in order, so with both m_EnableRenderer and m_DisableRenderer true the
		/// renderer ends disabled; each step is skipped when its component is missing.
		/// </summary>
		void Awake ()
		{
				if (m_EnableRenderer && GetComponent<Renderer> () != null) {
						GetComponent<Renderer> ().enabled = true;
				}
				if (m_DisableRenderer && GetComponent<Renderer> () != null) {
						GetComponent<Renderer> ().enabled = false;
				}
				// Removal comes after the enable and disable steps, which act on the renderer
				// first.
				if (m_RemoveRenderer && GetComponent<Renderer> () != null) {
						Radical.RemoveComponent (gameObject, typeof(Renderer));
				}
				if (m_RemoveMeshFilter)
			if (m_RemoveMeshFilter && GetComponent<MeshFilter>() != null) {
				Radical.RemoveComponent(gameObject, typeof(MeshFilter));
			}
		}
		

		void Start ()
		{
				
		}
		
}
