/*
 * Plays a credits sequence with the game paused. Enabling the object pauses through Manager, turns
 * off key commands and starts a coroutine that fades in, scrolls until the scroller reports it is
 * at the top, fades out, waits, then deactivates itself. Pressing Escape deactivates it early.
 * OnDisable undoes the pause and key-command changes, so both ways of closing resume the game.
 * IsFinished treats an inactive object as finished.
 */
using System.Collections;
using UnityEngine;

public class CreditsUi : MonoBehaviour
{
    public MultiElementScroller m_MultiElementScroller;

    public UiFader m_Fader;

    public float m_ScrollSpeed = 100f;

    public float m_PreFadeInTime = 2f;

    public float m_FadeInTime = 5f;

    public float m_FadeOutTime = 3f;

    public float m_PostFadeTime = 2f;

    public bool IsFinished()
    {
        return !base.gameObject.activeSelf;
    }

    private void OnEnable()
    {
        Manager.Pause();
        Manager.ptr.DisableKeyCommands();
        m_Fader.m_Loop = false;
        m_Fader.m_AutoStart = false;
        m_Fader.m_FadeIn = true;
        m_Fader.Reset();
        StartCoroutine(DoScrollRoutine());
    }

    private void Update()
    {
        if (Input.GetKey(KeyCode.Escape))
        {
            // Deactivating the GameObject also stops the running coroutine and triggers OnDisable,
            // so an early exit resumes the game just like the normal ending.
            Close();
        }
    }

    private void OnDisable()
    {
        Manager.UnPause();
        Manager.ptr.EnableKeyCommands();
    }

    private void Close()
    {
        base.gameObject.SetActive(false);
    }

    private IEnumerator DoScrollRoutine()
    {
        m_Fader.m_FadeTime = m_FadeInTime;
        m_Fader.m_PreFadeTime = m_PreFadeInTime;
        m_Fader.FadeAndDisable();
        // Polls each frame until the fader component has been disabled, which is how the end of
        // the fade is detected.
        while (m_Fader.enabled)
        {
            yield return null;
        }
        yield return new WaitForEndOfFrame();
        m_MultiElementScroller.Reset();
        while (!m_MultiElementScroller.AtTop())
        {
            // Unscaled delta time keeps the scroll rate independent of Time.timeScale; at speed
            // 100 and a 0.02 s frame, each step scrolls 2 units.
            m_MultiElementScroller.Scroll(m_ScrollSpeed * Time.unscaledDeltaTime);
            yield return null;
        }
        m_Fader.m_FadeTime = m_FadeOutTime;
        // The fader is reused for the fade-out, so its direction, duration and delay are switched
        // before the second FadeAndDisable call.
        m_Fader.m_FadeIn = false;
        m_Fader.m_PreFadeTime = 0f;
        m_Fader.FadeAndDisable();
        while (m_Fader.enabled)
        {
            yield return null;
        }
        yield return MonoBehaviourExtensions.WaitForSeconds(this, m_PostFadeTime, true);
        Close();
    }
}
