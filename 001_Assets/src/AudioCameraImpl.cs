using UnityEngine;

//--- AudioCameraImpl ------------------
// Implements the audio system's camera interface as connected to the Scripts platform camera
internal class AudioCameraImpl : IAudioCamera
{
    // These are called by the AudioSystem
    public Transform transform { get { return sCamera.main.transform; } }

    /// <summary>
    /// Each getter reads sCamera.main at call time, so these follow camera changes.
    /// </summary>
    public float nearClipPlane { get { return sCamera.main.nearClipPlane; } }

    public float aspect { get { return sCamera.main.aspect; } }

    public float fieldOfView { get { return sCamera.main.fieldOfView; } }
}
