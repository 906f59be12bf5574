/*
 * Scrolls its own RectTransform by setting the top offset to a scaled scroll value.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowScroll : MonoBehaviour
{

    

    Scrollbar sc;
	public float m_scale = 500;

	public void DoScroll(float _scroll)
	{
		RectTransform rt = transform as RectTransform;
        
		Vector3 v = rt.offsetMax;
		// Only y changes: a value of 0.5 with the default scale of 500 sets offsetMax.y to 250.
		v.y = m_scale*_scroll;
		rt.offsetMax = v;
	}
}
