/*
 * Fills a width-by-height rectangle on the XZ plane with copies of the template parented here, one
 * copy per step.
 */
using UnityEngine;

public class Replicator : MonoBehaviour 
{
	public float m_width;
	public float m_height;
	public float m_step;
	public Transform m_Template;

	// Use this for initialization
	void Start () 
	{
		int count = 0;
		// With width 10 and step 2, x takes 0, 2, 4, 6 and 8.
		for(float x = 0; x < m_width; x+= m_step)
		{
			for(float z = 0; z < m_height; z += m_step)
			{
				Transform t = (Transform)Instantiate(m_Template, transform.position + new Vector3(x, 0, z), Quaternion.identity);
				t.parent = transform;
				count++;
			}
		}
		Debug.Log(" created " + count);
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
