/*
 * On Start, merges the shared meshes of every active MeshFilter under this object, its own
 * included, into one new mesh on its own MeshFilter. Vertices are baked with each source's world
 * matrix, and the source objects are deactivated.
 */
using UnityEngine;

[RequireComponent (typeof(MeshRenderer))]
[RequireComponent (typeof(MeshFilter))]
public class meshCombine : MonoBehaviour {
	
	void Start(){
		MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter> ();
		CombineInstance[] combine = new CombineInstance[meshFilters.Length];
		
		for (int i=0; i<meshFilters.Length; i++) {
			combine[i].mesh = meshFilters [i].sharedMesh;
			combine[i].transform = meshFilters [i].transform.localToWorldMatrix;
			meshFilters[i].gameObject.SetActive(false);
		}
		
		transform.GetComponent<MeshFilter> ().mesh = new Mesh ();
		transform.GetComponent<MeshFilter> ().mesh.CombineMeshes (combine,false,true);
		// The loop also deactivated this object, because its own filter is in the list; this turns
		// it back on.
		transform.gameObject.SetActive (true);
	}
}
