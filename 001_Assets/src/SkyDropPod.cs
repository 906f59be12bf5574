using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

/// <summary>
/// This controls the dropping pod from the sky when a unit is selected to respawn
/// </summary>
public class SkyDropPod : NetworkBehaviour
{

    /// <summary>
    /// Also sets how long the fall takes: the pod reaches the ground at this time.
    /// </summary>
    public float m_SpawnTime = 1.5f; // time from the creation of this script to the spawn of the agent, also the drop time of the pod
    public float m_DeSpawnTimeAfterSpawn = 30.0f; // time from spawn of agent to self-destruction!
    /// <summary>
    /// The short delay lets listeners of the landing event give commands before the pod is killed.
    /// </summary>
    public float m_DestructTime = 0.01f; // time from touchdown to destruction.... required so bobcat script can give commands before Destroy

    private float m_Timer;

    private AgentAI m_AgentToSpawn;
    private AgentAI m_AgentSpawned;

    private float m_TEMPDist = 40.0f;

    public Transform m_Pod; // the model itself


    public MeshRenderer m_BloodMesh;
    private Material m_BloodMaterial;

    private bool m_IsFalling = true;

    public delegate void OnGroundFallDelegate(SkyDropPod s);
	private OnGroundFallDelegate m_Delegate = null;
	public event OnGroundFallDelegate OnGroundFall 
	{
		add
		{
			m_Delegate += value;
		}
		remove
		{
			m_Delegate -= value;
		}
	}

    public override void OnStartServer ()
    {
        (m_Pod).transform.position += Vector3.up * m_TEMPDist;

        m_IsFalling = true;
        m_Timer = 0.0f;

        var h = GetComponentInChildren<Health>();
        // The pod has its own health and is revived on every server start, so that the later
        // ForceKill has something to kill.
        h.Revive(false);
    }

    public void SetAgent( AgentAI a )
    {
        m_AgentToSpawn = a;
    }

    public AgentAI GetSpawnedAgent()
    {
        return m_AgentSpawned;
    }

    IEnumerator SelfDelete()
    {
        yield return new WaitForSeconds(m_DeSpawnTimeAfterSpawn);

        NetworkServer.Destroy(gameObject);
    }

    IEnumerator SelfDestruct()
    {
        yield return new WaitForSeconds(m_DestructTime);

        Health h = GetComponentInChildren<Health>();
        h.ForceKill(false, false);        
    }

    void Update ()
    {
        if( m_IsFalling )
        {
            m_Timer += Time.deltaTime;

            // Squaring the clamped fraction makes the fall speed up. Halfway through the time, the
            // pod has covered 25% of the 40 unit drop.
            m_Pod.transform.position = Vector3.Lerp(transform.position  + Vector3.up * m_TEMPDist, transform.position, Mathf.Pow( Mathf.Clamp01(m_Timer / m_SpawnTime), 2.0f ));

            // With no agent set, the pod stays at the ground and keeps waiting; it does not land.
            if (m_Timer >= m_SpawnTime && m_AgentToSpawn != null)
            {

                SECTR_AudioSystem.Play(AudioManager.Get().m_DropPodHit, this.transform, Vector3.zero, false);

                m_IsFalling = false;
                m_Pod.transform.position = transform.position;

				// Damage, respawn and the removal timers run only on the server. Clients only play
				// the effects and animation.
				if (isServer)
				{
					// clear anything within the drop radius (which coincides with the splat radius)
					AIWorld.ShockWaveDamage(transform.position, transform, 50.0f, 0.0f, 7.0f, 0.0f, 4.0f, 407742, false, WeaponAmmoType.explosive);	         

					m_AgentToSpawn.RespawnAt(transform.position,transform.rotation,false);

	                StartCoroutine(SelfDelete());
	                StartCoroutine(SelfDestruct());
				}
                
                // The agent is looked up again by class, since respawning may produce a different
                // instance.
                m_AgentSpawned = AgentAI.GetAgent(m_AgentToSpawn.GetClass());
                m_AgentToSpawn = null;

                StartCoroutine(PlayAnim());

				if (m_Delegate != null)
				{
					m_Delegate(this);
				}

				// Cleared so the landing event fires once, even if landing ran again.
				m_Delegate = null; // don't want multiple calls
            }
        }
    }

    IEnumerator PlayAnim()
    {
        while (m_AgentSpawned.m_Wardrobe == null)
        {
            yield return null;
        }
        // The agent is hidden in x-ray view while its body builds, and shown again after the exit
        // animation.
        m_AgentSpawned.m_Wardrobe.SetXrayAlpha(0f);

        // sometimes coroutine is run on server instance... we could probably fail if that coroutine unwinds too late
        while (m_AgentSpawned.m_Wardrobe == null || m_AgentSpawned.m_Wardrobe.m_BuildingBody == false)
        {
            yield return null;
        }

        while(m_AgentSpawned.m_Wardrobe == null || m_AgentSpawned.m_Wardrobe.m_BuildingBody == true)
        {
            yield return null;
        }

        m_AgentSpawned.SetAnimTrigger(AIEntity.m_APDropPodExit, false);


        // a bit janky, but we have two options: wait for the anim on the server, or wait a second
        yield return new WaitForSeconds(1f);

        while (m_AgentSpawned.m_Wardrobe == null)
        {
            yield return null;
        }

        m_AgentSpawned.m_Wardrobe.SetXrayAlpha(1f);

    }
}
