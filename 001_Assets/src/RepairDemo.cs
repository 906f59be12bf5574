/*
 * While the left mouse button is held, raycasts from sCamera.main through the cursor. When the hit
 * collider's parent is this object, it repairs the Deformable at the hit point, scaled by frame
 * time.
 */
using UnityEngine;

public class RepairDemo : MonoBehaviour
{
    private Deformable deformable;

    private void Awake()
    {
        deformable = GetComponent<Deformable>();
    }

    private void Update()
    {
        if (Input.GetMouseButton(0))
        {
            Ray r = sCamera.main.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;
            if (Physics.Raycast(r, out hit))
            {
                if (hit.collider.transform.parent == transform)
                {
                    deformable.Repair(Time.deltaTime, hit.point, 1f);
                }
            }
        }
    }
}
