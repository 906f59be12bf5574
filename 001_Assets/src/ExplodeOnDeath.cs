/*
 * Spawns an explosive Projectile when the owning AIEntity is killed, or earlier when StartFuse is
 * called. The owner is found by walking up the transform hierarchy. The Killed callback is
 * registered in Start and again on each enable, and a check on IsEventCallbackRegistered stops it
 * from being added twice. The explosive is instantiated once as a child and reused, and its
 * explosion handler unregisters the callback.
 */
using UnityEngine;

public class ExplodeOnDeath : MonoBehaviour
{
    public Transform m_ExplosiveObj;
    private AIEntity m_AIEntity;
    private Projectile m_ExplosiveInstance;

    // Use this for initialization
    void Start()
    {
        SetAIEntity();
        RegisterCallback();
    }

    void OnEnable()
    {
        RegisterCallback();
    }

    /// <summary>
    /// On the first enable, OnEnable runs before Start while m_AIEntity is still null, so this
    /// registration only takes effect on later re-enables.
    /// </summary>
    void RegisterCallback()
    {
        if (m_AIEntity != null && !m_AIEntity.IsEventCallbackRegistered(AIEventNotification.Killed, AIEntityEventCallback))
        {
            m_AIEntity.RegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallback);
        }
    }

    /// <summary>
    /// The search starts at this object and stops at the nearest ancestor that has an AIEntity, or
    /// at the root.
    /// </summary>
    void SetAIEntity()
    {
        if (m_AIEntity == null)
        {
            Transform parent = this.transform;
            while (parent != null && m_AIEntity == null)
            {
                m_AIEntity = parent.GetComponent<AIEntity>();
                parent = parent.parent;
            }
        }
    }

    /// <summary>
    /// Returns the projectile's fuse time without forcing it to explode. It returns 0 when no
    /// AIEntity exists up the hierarchy.
    /// </summary>
    public float StartFuse()
    {
        SetAIEntity();

        if (m_AIEntity == null)
        {
            return 0.0f;
        }

        Projectile explode = CreateExplosive();
        return explode.m_FuseTime;
    }

    public void AIEntityEventCallback(AIEntity _target, AIEventNotification _event)
    {
        Projectile explode = CreateExplosive();
        explode.ForceExplode();

        // Drone now explodes so we should remove the AIEntites hooks.
        m_AIEntity = null;
    }

    Projectile CreateExplosive()
    {
        Projectile explode = GetExplosive();
        // The owner's transform is passed as the thrower, and the throw starts and ends at this
        // object's position.
        explode.Throw(m_AIEntity.transform, transform.position, transform.position);
        explode.OnExplode += this.OnExplode;
        return explode;
    }

    void OnExplode()
    {
        if (m_AIEntity != null && m_AIEntity.IsEventCallbackRegistered(AIEventNotification.Killed, AIEntityEventCallback))
        {
            m_AIEntity.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallback);
        }
    }

    Projectile GetExplosive()
    {
        if (m_ExplosiveInstance == null)
        {
            Transform explodeInstance = (Transform)Instantiate(m_ExplosiveObj, transform.position, transform.rotation);
            explodeInstance.parent = transform;
            m_ExplosiveInstance = explodeInstance.GetComponent<Projectile>();
        }
        return m_ExplosiveInstance;
    }
}
