// Stand-in for the mesh deformation add-on: Deformable, the component that dents a mesh on impact and can repair it
// back towards its original shape. Meshes are not drawn or kept here, so there is nothing to repair.
using UnityEngine;

public class Deformable : MonoBehaviour
{
	// Moves the mesh back towards its original shape by _amount within _radius of _point.
	public void Repair(float _amount, Vector3 _point, float _radius)
	{
	}
}
