/*
 * Each frame, rotates the object to look along the line from the main camera to it, so its forward
 * axis points away from the camera. If building the look rotation throws, the error and direction
 * are logged and the identity rotation is applied.
 */
using System;
using UnityEngine;

public class faceCamera : MonoBehaviour
{
	private void Update()
	{
		Vector3 position = sCamera.main.transform.position;
		Vector3 forward = base.transform.position - position;
		forward.Normalize();
		Quaternion quaternion = Quaternion.identity;
		try
		{
			quaternion.SetLookRotation(forward);
		}
		catch (Exception ex)
		{
			Debug.LogError("Caught exception while faceCamera.\n" + ex + " delta " + forward);
		}
		base.transform.rotation = quaternion;
	}
}
