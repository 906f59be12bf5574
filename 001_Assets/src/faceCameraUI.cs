/*
 * In LateUpdate, after every Update, copies the main camera's forward direction so the object
 * stays parallel to the view plane.
 */
using UnityEngine;

public class faceCameraUI : MonoBehaviour
{
	private void LateUpdate()
	{
		Quaternion quaternion = Quaternion.identity;
		quaternion.SetLookRotation(sCamera.main.transform.forward);
		base.transform.rotation = quaternion;
	}
}
