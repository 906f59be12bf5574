/*
 * Removes its game object some time after it is enabled. A timer runs first, then all child
 * particle systems are stopped, and removal waits until their particles have died out. Removal
 * then goes through TrashMan despawning or Manager.Destroy. A five-frame buffer after each enable
 * keeps systems that have not emitted yet from counting as finished. SetTimeTillDeath restarts the
 * timer, and disabling the object while a timer is pending removes it at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This script, when added to a game object will automatically
/// destroy the game object after a given time
/// </summary>
public class DelayedDestroy : MonoBehaviour {
    /// <summary>
    /// Counted in frames, not seconds.
    /// </summary>
    private const int m_ParticleSpawnBuffer = 5;

    public bool m_UseTrashmanToDestroy = true;
    public float m_TimeTillDeath = 2;
    public bool m_UnscaledTime;
    protected ParticleSystem[] m_ParticleSystems;

    public bool m_DestroyComponent = false;

    private bool m_ParticleSpawnBufferFinished = false;
    private Coroutine m_DelayDestroyCoroutine = null;

    void Start(){
        // Includes inactive children, and collects them once, so systems added later are not
        // stopped or waited on.
        m_ParticleSystems = GetComponentsInChildren<ParticleSystem>(true);
    }

    void OnEnable(){
        // Clears any timer or buffer left from an earlier lifetime, so a pooled object starts
        // fresh each time it is re-enabled.
        StopAllCoroutines();
        m_DelayDestroyCoroutine = null;
        m_ParticleSpawnBufferFinished = false;
        StartCoroutine(DoParticleSpawnBuffer());

        // A time of zero or less starts no timer, and the object stays until SetTimeTillDeath is
        // called.
        if (m_TimeTillDeath > 0)
            SetTimeTillDeath(m_TimeTillDeath);
    }

    void OnDisable(){
        if (m_DelayDestroyCoroutine != null)
            DelayDestroy();
    }

    IEnumerator DoParticleSpawnBuffer(){
        for (int i = 0; i < m_ParticleSpawnBuffer; ++i)
            yield return null; // covers case of spawning particle in OnEnable

        m_ParticleSpawnBufferFinished = true;
    }

    public void SetTimeTillDeath(float t){
        // Only one timer runs at a time, and a new call replaces the pending one.
        if (m_DelayDestroyCoroutine != null)
            StopCoroutine(m_DelayDestroyCoroutine);

        // Coroutines cannot start on an inactive object, so removal happens immediately instead.
        if (gameObject.activeInHierarchy) {
            m_DelayDestroyCoroutine = StartCoroutine(DelayDestroyCoroutine(t));
        } else {
            DelayDestroy();
        }
    }

    IEnumerator DelayDestroyCoroutine(float timeTillDeath){
        // Waits in unscaled time when m_UnscaledTime is set, so pausing the time scale does not
        // delay the destroy.
        yield return this.WaitForSeconds(timeTillDeath, m_UnscaledTime);

        TellParticlesToStop();
        while (!AllParticleSystemsAreFinished()){
            yield return null;
        }
        DelayDestroy();
    }

    void TellParticlesToStop(){
        if (m_ParticleSystems != null){
            for (int i = 0; i < m_ParticleSystems.Length; ++i)
                m_ParticleSystems[i].Stop();
        }
    }

    bool AllParticleSystemsAreFinished(){
        // With no particle systems the check passes at once, and removal follows the timer
        // directly.
        if (m_ParticleSystems != null && m_ParticleSystems.Length > 0){
            if (!m_ParticleSpawnBufferFinished)
                return false;
            
            for (int i = 0; i < m_ParticleSystems.Length; ++i){
                if (m_ParticleSystems[i].particleCount > 0)
                    return false;
            }
        }
        return true;
    }

    void DelayDestroy(){
        // Also stops the spawn-buffer coroutine and clears the handle, so OnDisable does not call
        // this a second time.
        StopAllCoroutines();
        m_DelayDestroyCoroutine = null;

        if (m_UseTrashmanToDestroy) {
            // The TrashMan path acts only while the object is active in the hierarchy, so from
            // OnDisable or on an inactive object it does nothing.
            if (gameObject.activeInHierarchy) {
                if (m_DestroyComponent) {
                    // Destroy(this) removes only this component and takes effect at the end of the
                    // frame, after the despawn call below.
                    Destroy(this);
                }
                TrashMan.despawn(gameObject);
            }
        } else {
            Manager.Destroy(gameObject);
        }
    }
}
