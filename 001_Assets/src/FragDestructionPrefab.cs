/*
 * Spawns debris prefabs around an object when Explode runs. Explode is triggered by OnEnable if
 * m_ExecuteOnEnable is set, or by Death with a non-negative value if m_ExecuteOnDeath is set. Each
 * clone gets a random lifetime unless it already carries DelayedDestroy, and every Rigidbody under
 * it receives a starting velocity plus a random impulse and spin. With m_InheritVelocity on and a
 * Rigidbody present, the component registers with CallbackManager so that Logic keeps sampling the
 * object's velocity for the debris to inherit. On the first pass of a save reset, each spawn
 * prefab is deactivated.
 */
using System;
using UnityEngine;

[Serializable]
public class PartDestructionPrefab
{
    public Vector3 m_spawnPosition;
    public Transform m_spawnFragPrefab;
}

public class FragDestructionPrefab : MonoBehaviour, ICallback
{
    public PartDestructionPrefab[] m_ParentDebris;
    public bool m_ExecuteOnEnable = false;
    public bool m_InheritVelocity = false;

    Rigidbody m_InheritVelocityRigidBody;

    Vector3 m_LastFramesPosition;


    public float m_ScaleXZ = 4;
    public float m_ScaleY = 2;
    public float m_Spin = 1;
    public float m_PartsPersistForMin = 30;
    public float m_PartsPersistForMax = 40;
    public bool m_ExecuteOnDeath = true; //cause if the model is on fire out, this would not change any visual, so no point in spawning the gears and shit.
    public Vector3 m_VelocityVector = Vector3.zero;

    [Range(0, 1)]
    public float m_InheritVelocityAmount = 0.5f;

    /// <summary>
    /// This holds the latest sample taken by Logic and stays zero until Logic runs.
    /// </summary>
    Vector3 m_InheritVelocityVector = Vector3.zero;


    void Awake()
    {
        SaveGame.OnReset += OnReset;
    }
    void OnReset(int pass, bool lastPass)
    {
        if (pass == 0)
        {
            Init();
        }

    }
    void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;
    }

    void Start()
    {
        FindRigidBodies();
        // Seeding the last position makes the first kinematic sample measure one frame's movement
        // rather than distance from the world origin.
        m_LastFramesPosition = transform.position;

    }
    void Init()
    {
        foreach (var p in m_ParentDebris)
        {
            if (p.m_spawnFragPrefab != null)
            {

                p.m_spawnFragPrefab.gameObject.SetActive(false);
            }

        }
    }

    public void Callback()
    {
    }
    public bool IsDestroyed()
    {
        return false;
    }
    void FindRigidBodies()
    {
        if(m_InheritVelocity)
        {
            m_InheritVelocityRigidBody = gameObject.GetComponent<Rigidbody>();
            if(m_InheritVelocityRigidBody == null)
            {
                // Without a Rigidbody, inheritance is switched off, no callback is registered, and
                // spawned debris starts from zero velocity.
                m_InheritVelocity = false;
            }
            else
            {
                m_InheritVelocity = true;
                CallbackManager.AddLogicCallback(this);
            }
        }
    }
    public void Logic()
    {
        if(m_InheritVelocity && m_InheritVelocityRigidBody != null)
        {
            if(m_InheritVelocityRigidBody.isKinematic)
            {
                // For a kinematic body the velocity is estimated from position change over frame
                // time, so moving 0.2 units in a 0.02 second frame gives 10 units per second.
                m_InheritVelocityVector = (transform.position - m_LastFramesPosition)/Time.deltaTime;
                m_LastFramesPosition = transform.position;
            }
            else
            {
                m_InheritVelocityVector = m_InheritVelocityRigidBody.velocity;
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Transform t = this.transform;
        foreach (var p in m_ParentDebris)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(t.position + (t.rotation * p.m_spawnPosition), t.localScale.x * 0.5f);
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
    void FindDebriesSpawnAndSetForces(bool _kinematic)
    {
        // This allows at most one sound per explosion, taken from the first clone whose FX
        // component has a sound assigned.
        bool soundPlayed = false;
        foreach (var p in m_ParentDebris)
        {

            GameObject gameObject = this.gameObject;
            Transform t = gameObject.transform;

            Vector3 offset = t.rotation * p.m_spawnPosition;

            Transform clone = TrashMan.spawn(p.m_spawnFragPrefab, t.position + offset, t.rotation);

            if(!soundPlayed)
            {
                // Play destruction sound
                FX_ResetAndPlayParticlesOnEnable fogObj = clone.GetComponent<FX_ResetAndPlayParticlesOnEnable>();
                if(fogObj != null && fogObj.m_ParentPlay != null)
                {
                    // The sound plays at this object's position, not at the clone's.
                    SECTR_AudioSystem.Play(fogObj.m_ParentPlay, transform.position, false);
                    soundPlayed = true;
                }
            }

            // Only despawn after delay if we don't already have a delayed destroyed attached
            if (clone.GetComponent<DelayedDestroy>() == null)
            {
                // Clones with the FX component end through PlayFor with the random lifetime;
                // others are despawned by TrashMan after it.
                FX_ResetAndPlayParticlesOnEnable fogObj = clone.GetComponent<FX_ResetAndPlayParticlesOnEnable>();
                if (fogObj != null)
                {
                    fogObj.PlayFor(UnityEngine.Random.Range(m_PartsPersistForMin, m_PartsPersistForMax));
                }
                else
                {
                    TrashMan.despawnAfterDelay(clone.gameObject, UnityEngine.Random.Range(m_PartsPersistForMin, m_PartsPersistForMax));
                }
            }

            // The clone root's own Rigidbody is included along with those of its children.
            var orbs = clone.gameObject.GetComponentsInChildren<Rigidbody>();

            foreach (var r in orbs)
            {

                if (m_InheritVelocity)
                {
                    // Lerping from zero scales the inherited velocity: at the default 0.5, a
                    // parent moving at (10,0,0) gives (5,0,0) before m_VelocityVector is added.
                    r.GetComponent<Rigidbody>().velocity = Vector3.Lerp(Vector3.zero, m_InheritVelocityVector, m_InheritVelocityAmount);
                }
                else
                {
                    r.GetComponent<Rigidbody>().velocity = Vector3.zero;
                }
                r.GetComponent<Rigidbody>().velocity += m_VelocityVector;


                // This is the same per-axis scaling as the velocity pass: with defaults,
                // horizontal components times 4 and vertical times 2.
                Vector3 rndDir = UnityEngine.Random.onUnitSphere;
                rndDir.x = rndDir.x * m_ScaleXZ;
                rndDir.z = rndDir.z * m_ScaleXZ;
                rndDir.y = rndDir.y * m_ScaleY;

                r.AddTorque(UnityEngine.Random.onUnitSphere * m_Spin);                
                r.AddForce(rndDir, ForceMode.Impulse);                
            }
        }
    }
    void OnEnable()
    {
        if(m_ExecuteOnEnable)
        {
            Explode();
        }
    }

    public void Death(float val)
    {
        // A negative val never explodes, even with m_ExecuteOnDeath set.
        if (m_ExecuteOnDeath && val >= 0)
        {
            Explode();
        }
    }

    public void Explode()
    {
        FindDebriesSpawnAndSetForces(false);
    }
}
