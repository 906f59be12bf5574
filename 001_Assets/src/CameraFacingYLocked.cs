using UnityEngine;

/// <summary>
/// Turns its object about the vertical axis to face the camera, such as a light glow card.
/// </summary>
public class CameraFacingYLocked : MonoBehaviour
{
    void LateUpdate()
    {
        Camera camera = Camera.main;
        if (camera == null)
        {
            return;
        }
        Vector3 toCamera = camera.transform.position - transform.position;
        toCamera.y = 0f;
        if (toCamera.sqrMagnitude > 0f)
        {
            transform.rotation = Quaternion.LookRotation(toCamera);
        }
    }
}
