using UnityEngine;

/// <summary>
/// This represents a true prefab instantiation. If you add the nested GameObject to a prefab, then the change
/// will affect EVERY prefab that uses this, rather than just the single nested prefab.
///
/// In editor mode, you can click the button to replace this gameobject with a proper nested prefab.
/// </summary>
public class PrefabInPrefab : MonoBehaviour 
{
	public Transform m_Prefab;

	/// <summary>
	/// Replaces this object with a new prefab instance that copies its placement, name, layer,
	/// static flag, tag and active state.
	/// </summary>
	public void UpdatePrefab()
	{
		Transform n = (Transform) Instantiate(m_Prefab, transform.position, transform.rotation);
		n.parent = transform.parent;
		n.localScale = transform.localScale;
		n.name = name;
		n.gameObject.layer = gameObject.layer;
		n.gameObject.isStatic = gameObject.isStatic;
		n.tag = gameObject.tag;
		n.gameObject.SetActive(gameObject.activeSelf);

		PrefabInPrefab pip = n.gameObject.GetComponent<PrefabInPrefab>();
		// A prefab that already carries this component keeps its own reference.
		if(pip == null)
		{
			pip = n.gameObject.AddComponent<PrefabInPrefab>();
			pip.m_Prefab = m_Prefab;
		}
		// The replacement is complete before this object is destroyed, so the copied values are
		// still readable.
		DestroyImmediate(gameObject);
	}
}
