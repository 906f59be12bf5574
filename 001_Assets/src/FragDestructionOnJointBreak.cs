/*
 * Turns a jointed piece into debris once it is deactivated. Breaking its joint, a collision faster
 * than a threshold, its connected body going inactive, or its body falling asleep can each
 * deactivate it, depending on the flags. OnDisable then spawns every configured debris prefab at
 * its local offset and pushes each child with a random impulse and spin. A coroutine started in
 * Awake polls the connection and sleep conditions every fragSleepTime seconds.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[Serializable]
public class FX_OnJointBreakFragDestructionPrefab
{
    public Vector3 m_spawnPosition;
    public Transform m_spawnFragPrefab;
}

public class OnJointBreakFragDestructionPrefab : MonoBehaviour
{
    public PartDestructionPrefab[] m_ParentDebris;
    public bool fragOnSleep;
    public bool fragOnConnectionDisable;
    public bool AddForceOnBreakToRigidBody;
    Transform target;
    Joint targetJoint;
    Rigidbody targetRigidbody;
    Transform connectedTransform;

    public float m_ScaleXZ = 4;
    public float m_ScaleY = 2;
    public float m_Spin = 1;
    public float m_PartsPersistForMin = 30;
    public float m_PartsPersistForMax = 40;

    public float collisionMaxReletiveVelocity = 2;
    public float fragSleepTime=1;
    public bool fragOnBreak = true;

    public float rb_ScaleXZ = 4;
    public float rb_ScaleY = 2;
    public float rb_Spin = 1;

    // Use this for initialization
    void Awake()
    {
        target = transform;
        // Without a Joint nothing is polled and targetRigidbody stays unset; an error is logged
        // instead.
        targetJoint = GetComponent<Joint>();
        if (targetJoint != null)
        {
            if (targetJoint.connectedBody != null)
            {
                connectedTransform = targetJoint.connectedBody.transform;
            }
            targetRigidbody = GetComponent<Rigidbody>();
            StartCoroutine(CheckForFragmentation());
        }
        else
        {
            Debug.LogError("No joint found");
        }
    }

    void Init()
    {
        foreach (var p in m_ParentDebris)
        {
            if (p.m_spawnFragPrefab != null)
            {
                foreach (Transform t in p.m_spawnFragPrefab)
                {
                    t.gameObject.SetActive(false);
                }
            }

        }
    }

    /// <summary>
    /// The sphere radius is half the object's local x scale.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Transform t = this.transform;
        foreach (var p in m_ParentDebris)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(t.position + (t.rotation * p.m_spawnPosition), t.localScale.x * 0.5f);
        }
    }

    IEnumerator CheckForFragmentation()
    {
        // Deactivation ends the loop, and Unity also stops coroutines on an inactive object.
        while (target.gameObject.activeSelf)
        {
            // This is only checked when the joint had a connected body at Awake.
            if (fragOnConnectionDisable && connectedTransform != null && !connectedTransform.gameObject.activeSelf)
            {
                target.gameObject.SetActive(false);
            }

            // A Rigidbody on this object is required, because IsSleeping is evaluated before
            // fragOnSleep is tested.
            if(targetRigidbody.IsSleeping() && fragOnSleep)
            {
                target.gameObject.SetActive(false);
            }
            

            yield return new WaitForSeconds(fragSleepTime);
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

    void FindDebriesSpawnAndSetForces()
    {

        foreach (var p in m_ParentDebris)
        {

            GameObject gameObject = this.gameObject;
            Transform t = gameObject.transform;

            // The offset is in local axes: on an object rotated 90 degrees about z, an offset of
            // (0,1,0) lands one unit along world -x.
            Vector3 offset = t.rotation * p.m_spawnPosition;

            Transform clone = TrashMan.spawn(p.m_spawnFragPrefab, t.position + offset, t.rotation);

            TrashMan.despawnAfterDelay(clone.gameObject, UnityEngine.Random.Range(m_PartsPersistForMin, m_PartsPersistForMax));

            // Only the clone's direct children are activated and pushed; the clone root gets no
            // force.
            foreach (Transform child in clone)
            {
                child.gameObject.SetActive(true);
                Rigidbody rb = child.gameObject.GetComponent<Rigidbody>();
                AddForce(rb, m_ScaleXZ, m_ScaleY, m_Spin);
            }

        }
    }
    /// <summary>
    /// A null body is ignored. Otherwise the velocity is zeroed and a random unit direction is
    /// scaled per axis: with defaults x and z are multiplied by 4 and y by 2, so an impulse is at
    /// most 4 long.
    /// </summary>
    void AddForce(Rigidbody rb, float scaleXZ, float scaleY, float spin)
    {
        if (rb)
        {
            rb.GetComponent<Rigidbody>().velocity = Vector3.zero;
            Vector3 forceVector = UnityEngine.Random.onUnitSphere;

            forceVector.x = forceVector.x * scaleXZ;
            forceVector.z = forceVector.z * scaleXZ;
            forceVector.y = forceVector.y * scaleY;

            rb.AddTorque(UnityEngine.Random.onUnitSphere * spin);
            rb.AddForce(forceVector, ForceMode.Impulse);
        }
    }


    void OnJointBreak()
    {
        if (fragOnBreak)
        {
            target.gameObject.SetActive(false);
        }

        if(AddForceOnBreakToRigidBody)
        {
            // This uses the rb_ scales, which are separate from the debris scales.
            AddForce(targetRigidbody, rb_ScaleXZ, rb_ScaleY, rb_Spin);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // relativeVelocity is the closing speed between the two colliders; above the threshold (2
        // by default) the piece deactivates.
        if (collision.relativeVelocity.magnitude > collisionMaxReletiveVelocity)
        {
            target.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// OnDisable runs on any deactivation, so disabling the object by other means also spawns the
    /// debris.
    /// </summary>
    void OnDisable()
    {
        FindDebriesSpawnAndSetForces();
    }
}
