using UnityEngine;
using System.Collections;

/// <summary>
/// a tutorial that just displays the text and audio  and disables self.
/// </summary>
public class VoiceOverTutorial : TutorialBase
{

    [Tooltip("Audio to play")]
    public SECTR_AudioCue m_Sound;
    protected SECTR_AudioCueInstance m_OnEnableSoundInstance;

    [Tooltip("Text to display")]
    public string m_Instructions = string.Empty;

    [Tooltip("If no audio, wait for this time. Otherwise wait until audio complete")]
    public float m_TimeToWait = 3.0f;

    private void OnEnable()
    {
        StartCoroutine(RunTutorial());
    }

    private IEnumerator RunTutorial()
    {
        // wait for agents to exist
        yield return this.WaitForAgentToSpawn();

        // play sound if we have one.
        if (m_Sound != null)
        {
            // Played at the origin rather than at any agent.
            m_OnEnableSoundInstance = SECTR_AudioSystem.Play(m_Sound, Vector3.zero, false);
            m_OnEnableSoundInstance.Volume = 1f;
        }

        // show text
        if (!string.IsNullOrEmpty(m_Instructions))
        {
            TutorialDetail.Show(GetLoc(m_Instructions));
        }

        // wait
        if (m_Sound == null)
        {
            yield return new WaitForSeconds(m_TimeToWait);  
        }
        else
        {
            // Waits while the cue instance is active, so the tutorial ends when the sound stops.
            yield return this.WaitForBool(() => { return m_OnEnableSoundInstance.Active; }  );
        }

        Debug.Log("Voice over tutorial complete.");
        // Disabling ends this tutorial; enabling it again restarts the coroutine from the start.
        gameObject.SetActive(false);

    }

}
