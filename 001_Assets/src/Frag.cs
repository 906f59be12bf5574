/*
 * Breaks a model into physics debris. Death with a non-negative value waits one frame, deactivates
 * this GameObject, then spawns a copy of each part's prefab at its skeleton bone. Each copy is
 * launched outward with an impulse and a spin, and is despawned after a random lifetime. Part
 * pairs a bone with the prefab to copy there.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[Serializable]
public class Part
{
    public Transform m_SkeletonBone;
    public Transform m_PrefabSpawnPart;
}
public class Frag : MonoBehaviour
{
    public Part[] m_Parts;
    public float m_ScaleXZ = 4;
    public float m_ScaleY = 2;
    public float m_Spin = 1;
    public float m_PartsPersistForMin = 30;
    public float m_PartsPersistForMax = 40;

    void Start()
    {
        Init();
    }

    void Init()
    {
        foreach (var p in m_Parts)
        {
            if (p.m_PrefabSpawnPart != null)
            {
            }

        }
    }

    string fullName(Transform n)
    {
        if (n.parent != null && n.parent.parent != null)
        {
            return fullName(n.parent) + "/" + n.name;
        }
        else
            return n.name;
    }
    // sets at the current position
    void SpawnAndSetToCurrentPosition(bool _kinematic)
    {
        foreach (var p in m_Parts)
        {
            if (p.m_PrefabSpawnPart != null)
            {
                // The flag is written on the source prefab rather than on the spawned clone, and
                // Explode always passes false.
                p.m_PrefabSpawnPart.GetComponent<Rigidbody>().isKinematic = _kinematic;
                Transform t = p.m_SkeletonBone;
                if (t != null)
                {

                    Transform clone = TrashMan.spawn(p.m_PrefabSpawnPart, t.position, t.rotation);

                    // The lifetime is uniform between the min and max values, which default to 30
                    // and 40 seconds.
                    TrashMan.despawnAfterDelay(clone.gameObject, UnityEngine.Random.Range(m_PartsPersistForMin, m_PartsPersistForMax));

                    clone.gameObject.SetActive(true);
                    clone.GetComponent<Rigidbody>().velocity = Vector3.zero;
                    Vector3 dir = clone.position - transform.position;

                    // The push points away from this object's origin and grows with the bone's
                    // distance: with default scales, a bone 0.5 units out along x gives (2,2,0)
                    // plus a random unit vector.
                    Vector3 force = dir * m_ScaleXZ + Vector3.up * m_ScaleY;
                    force += UnityEngine.Random.onUnitSphere;
                    clone.GetComponent<Rigidbody>().AddTorque(UnityEngine.Random.onUnitSphere * m_Spin);
                    clone.GetComponent<Rigidbody>().AddForce(force, ForceMode.Impulse);
                }
            }
        }
    }
    // method called via NetworkMessageSend
    public void Death(float val)
    {
        if (val >= 0)
        { 
            StartCoroutine(ExplodeAfterPause());
        }
    }
    IEnumerator ExplodeAfterPause()
    {
        yield return null;
        Explode();
    }
    public void Explode()
    {
        this.gameObject.SetActive(false);
        SpawnAndSetToCurrentPosition(false);
    }
}
