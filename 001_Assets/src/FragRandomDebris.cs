/*
 * Scatters randomly chosen debris pieces around an offset point. Death with a non-negative value
 * deactivates this object and spawns m_Count clones, each picked at random from m_Parts. Each
 * clone is placed in the upper half of a sphere of radius m_Radius with a random rotation, pushed
 * outward with an impulse and spin, and despawned after a random lifetime.
 */
using System;
using UnityEngine;

[Serializable]
public class FragRandomDebris : MonoBehaviour
{
    public Transform[] m_Parts;
    public Vector3 m_Offset;
    public int m_Count = 4;
    public float m_Radius = 0.5f;
    public float m_ScaleXZ = 4;
    public float m_ScaleY = 2;
    public float m_Spin = 1;
    public float m_PartsPersistForMin = 30;
    public float m_PartsPersistForMax = 40;

    void Start()
    {
    }


    // sets at the current position
    void SpawnAndSetToCurrentPosition(bool _kinematic)
    {
        // An empty array only logs an error and spawns nothing.
        if(m_Parts.Length == 0)
        {
            Debug.LogError(" no Debris parts setup for frag debris  " + transform.name);
            return;
        }
        // Picks may repeat, and a null slot skips that spawn without a replacement, so fewer than
        // m_Count pieces can appear.
        for (int i = 0; i < m_Count; i++)
        {
            Transform part = m_Parts[UnityEngine.Random.Range(0, m_Parts.Length)];

            if (part != null)
            {
                part.GetComponent<Rigidbody>().isKinematic = _kinematic;

                var localDir = UnityEngine.Random.onUnitSphere * m_Radius;
                // Mirroring y keeps every spawn at or above the offset point: a sample of
                // (0.6,-0.8,0) times 0.5 becomes (0.3,0.4,0).
                localDir.y = Mathf.Abs(localDir.y);

                Vector3 position = localDir + (transform.position + m_Offset);
                Quaternion rotation = UnityEngine.Random.rotationUniform;

                Transform clone = TrashMan.spawn(part, position, rotation);

                TrashMan.despawnAfterDelay(clone.gameObject, UnityEngine.Random.Range(m_PartsPersistForMin, m_PartsPersistForMax));

                clone.gameObject.SetActive(true);
                clone.GetComponent<Rigidbody>().velocity = Vector3.zero;
                Vector3 dir = clone.position - transform.position;

                // The direction is measured from this object's position, so m_Offset also tilts
                // the push toward the offset side.
                Vector3 force = dir * m_ScaleXZ + Vector3.up * m_ScaleY;
                force += UnityEngine.Random.onUnitSphere;
                clone.GetComponent<Rigidbody>().AddTorque(UnityEngine.Random.onUnitSphere * m_Spin);
                clone.GetComponent<Rigidbody>().AddForce(force, ForceMode.Impulse);
            }
        }
    }
    // method called via NetworkMessageSend
    public void Death(float val)
    {
        if (val >= 0)
        { 
            Explode(true);
        }
    }
    public void Explode(bool _killParent)
    {
        if(_killParent)
        {
            gameObject.SetActive(false);
        }
        SpawnAndSetToCurrentPosition(false);
    }
}
