/*
 * Spins the object about world up through its own position, Speed degrees per second.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour
{
	public float Speed;

	private void Update()
	{
		base.transform.RotateAround(base.gameObject.transform.position, Vector3.up, Speed * Time.deltaTime);
	}
}
