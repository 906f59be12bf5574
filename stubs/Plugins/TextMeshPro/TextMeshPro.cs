// Stand-in for TextMesh Pro: a text label placed in the world. Its text is kept; nothing is drawn.
using UnityEngine;

namespace TMPro
{
	public class TextMeshPro : MonoBehaviour
	{
		public string text { get; set; }
	}
}
