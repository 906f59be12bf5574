using UnityEngine;

/// <summary>
/// Restarts the particle systems under it each time it is enabled; PlayFor also returns it to its
/// pool after the given time. m_ParentPlay is the sound of the effect.
/// </summary>
public class FX_ResetAndPlayParticlesOnEnable : MonoBehaviour
{
    public SECTR_AudioCue m_ParentPlay;

    void OnEnable()
    {
        ResetAndPlay();
    }

    private void ResetAndPlay()
    {
        foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>(true))
        {
            particles.Clear(false);
            particles.Play(false);
        }
    }

    public void PlayFor(float seconds)
    {
        ResetAndPlay();
        TrashMan.despawnAfterDelay(gameObject, seconds);
    }
}
