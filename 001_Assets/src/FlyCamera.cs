using UnityEngine;

/// <summary>
/// Free debug camera: the mouse turns it, W/A/S/D move it, Q/E lower and raise it, Shift is fast.
/// It moves its own transform; the scene camera copies it.
/// </summary>
public class FlyCamera
{
    public Transform transform;

    private const float MoveSpeed = 20f;
    private const float FastMultiplier = 4f;
    private const float LookSpeed = 3f;

    public void Update()
    {
        Vector3 euler = transform.rotation.eulerAngles;
        euler.y += Input.GetAxis("Mouse X") * LookSpeed;
        euler.x -= Input.GetAxis("Mouse Y") * LookSpeed;
        transform.rotation = Quaternion.Euler(euler.x, euler.y, 0f);

        Vector3 move = Vector3.zero;
        if (Input.GetKey(KeyCode.W)) move += Vector3.forward;
        if (Input.GetKey(KeyCode.S)) move += Vector3.back;
        if (Input.GetKey(KeyCode.A)) move += Vector3.left;
        if (Input.GetKey(KeyCode.D)) move += Vector3.right;
        if (Input.GetKey(KeyCode.Q)) move += Vector3.down;
        if (Input.GetKey(KeyCode.E)) move += Vector3.up;

        float speed = MoveSpeed;
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            speed *= FastMultiplier;
        }
        // Unscaled, so the camera still flies while the game is paused.
        transform.position += transform.rotation * move * speed * Time.unscaledDeltaTime;
    }
}
