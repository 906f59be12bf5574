using UnityEngine;

/// <summary>
/// When placed on a prefab instance, this instance informs the prefab what prefab it is an instance of,
/// so that if a member of the prefab (for example, via the prefab overlay system) the prefab instance can figure out
/// which prefab has been changed and dynamically replace itself with the prefab instance.
///
/// All executed in the editor.
/// </summary>

[ExecuteInEditMode]
public class PrefabInstance : MonoBehaviour 
{
	public GameObject prefab;
}
