/*
 * Moves the object around a circle of random radius 30 to 40, centred on the world origin in the
 * XZ plane, at one radian per second of scaled time.
 */
using UnityEngine;

public class TestMoveInCircle : MonoBehaviour {

    float angle;
    float radius;

    // Use this for initialization
    void Start () {
        angle = UnityEngine.Random.value * 10;
        radius = 30 + UnityEngine.Random.value * 10;

        float x = Mathf.Cos(angle) * radius;
        float z = Mathf.Sin(angle) * radius;
        transform.position = new Vector3(x, 0, z);
    }
	
	// Update is called once per frame
	void Update () {
        // One full loop takes about 6.28 seconds.
        angle = angle + Time.deltaTime * 1;

        float x = Mathf.Cos(angle) * radius;
        float z = Mathf.Sin(angle) * radius;
        transform.position = new Vector3(x, 0, z);
    }
}
