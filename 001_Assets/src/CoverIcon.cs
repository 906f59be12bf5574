/*
 * Places a cover marker at a position and heading and shows one of two static icons, one for real
 * cover and one for an out-of-cover spot. Awake caches any Animation or Animator on the two
 * animated icons, starts their intro clip or trigger once and hides both static icons. PlayAnim
 * replays the animation for whichever static icon is showing, hides both icons, then blocks
 * ShowCover for 0.4 s through m_ForceDisabled.
 */
using System.Collections;
using UnityEngine;

public class CoverIcon : MonoBehaviour
{
    public Transform m_OutOfCoverIcon;
    public Transform m_DirectionIcon;
    public Transform m_OutOfCoverStaticIcon;
    public Transform m_DirectionStaticIcon;

    Animation m_OutOfCoverIconAnimation;
    Animation m_DirectionIconAnimation;

    public Animator m_OutOfCoverIconAnimator;
    Animator m_DirectionIconAnimator;
    /// <summary>
    /// True only while DisableCursorsTemporarily is waiting; ShowCover does nothing during that
    /// time.
    /// </summary>
    private bool m_ForceDisabled;

    void Awake()
    {
        m_OutOfCoverIconAnimation = m_OutOfCoverIcon.GetComponent<Animation>();
        m_DirectionIconAnimation = m_DirectionIcon.GetComponent<Animation>();

        if (m_DirectionIconAnimation != null)
        {
            m_DirectionIconAnimation.Play("Goto_Cover_01");
        }

        if (m_OutOfCoverIconAnimation != null)
        {
            m_OutOfCoverIconAnimation.Play("Goto_01");
        }

        m_OutOfCoverIconAnimator = m_OutOfCoverIcon.GetComponent<Animator>();
        m_DirectionIconAnimator = m_DirectionIcon.GetComponent<Animator>();

        if (m_DirectionIconAnimator != null)
        {
            m_DirectionIconAnimator.SetTrigger("DoThing");
        }

        if (m_OutOfCoverIconAnimator != null)
        {
            m_OutOfCoverIconAnimator.SetTrigger("DoThing");
        }

        Hide();
    }

    public void ShowCover(CoverNode coverNode)
    {
        // A fake cover node is shown with the out-of-cover icon.
        ShowCover(coverNode.transform.position, coverNode.transform.forward, !coverNode.isFake);
    }

    public void ShowCover(Vector3 pos, Vector3 dir, bool inCover)
    {
        if (m_ForceDisabled)
            return;

        if (!Manager.m_UIOn)
        {
            return;
        }

        transform.position = pos;
        // Points the marker's forward axis along dir, with world up kept as up.
        transform.LookAt(pos + dir, Vector3.up);
        // SetActive is called only when the state differs, so repeated calls with the same inCover
        // leave both objects untouched.
        if (m_DirectionStaticIcon.gameObject.activeSelf != inCover)
            m_DirectionStaticIcon.gameObject.SetActive(inCover);

        if (m_OutOfCoverStaticIcon.gameObject.activeSelf != !inCover)
            m_OutOfCoverStaticIcon.gameObject.SetActive(!inCover);
    }

    public void Hide()
    {
        if (m_OutOfCoverStaticIcon != null)
            m_OutOfCoverStaticIcon.gameObject.SetActive(false);

        if (m_DirectionStaticIcon != null)
            m_DirectionStaticIcon.gameObject.SetActive(false);
    }

    public void PlayAnim()
    {
        // These active checks must run before the Hide below, which turns both static icons off.
        if (m_DirectionStaticIcon.gameObject.activeSelf)
        {
            if (m_DirectionIconAnimation != null)
            {
                m_DirectionIconAnimation.Stop();
                m_DirectionIconAnimation.Play("Goto_Cover_01");
            }
            if (m_DirectionIconAnimator != null)
            {
                m_DirectionIconAnimator.SetTrigger("DoThing");
            }
        }

        if (m_OutOfCoverStaticIcon.gameObject.activeSelf)
        {
            if (m_OutOfCoverIconAnimation != null)
            {
                m_OutOfCoverIconAnimation.Stop();
                m_OutOfCoverIconAnimation.Play("Goto_01");
            }
            if (m_OutOfCoverIconAnimator != null)
            {
                m_OutOfCoverIconAnimator.SetTrigger("DoThing");
            }
        }

        Hide();
        StartCoroutine(DisableCursorsTemporarily());
    }

    IEnumerator DisableCursorsTemporarily()
    {
        m_ForceDisabled = true;
        yield return new WaitForSeconds(0.4f);
        m_ForceDisabled = false;
    }
}
