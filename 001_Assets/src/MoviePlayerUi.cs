/*
 * Plays the MovieTexture found on a RawImage while this component is enabled. When the texture is
 * shared, the original plays directly. Otherwise each enable plays a fresh copy, and disable
 * destroys that copy.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MoviePlayerUi : MonoBehaviour
{
    public bool m_Loop = false;
    public RawImage m_Graphic;
    [Tooltip("Movie texture is shared")]
    public bool m_SharedInstance = false;

    protected MovieTexture m_PlaybackMovieTexture;
    protected MovieTexture m_OriginalMovieTexture;

    void Awake()
    {
        // The as cast gives null when the image holds some other texture type, which OnEnable then
        // reports.
        m_OriginalMovieTexture = m_Graphic.mainTexture as MovieTexture;
    }

    void OnEnable()
    {
        if (m_OriginalMovieTexture == null)
        {
            Debug.LogError("No movie texture found");
            return;
        }
        if (m_SharedInstance)
        {
            m_PlaybackMovieTexture = m_OriginalMovieTexture;
        }
        else
        {
            m_PlaybackMovieTexture = Instantiate(m_OriginalMovieTexture) as MovieTexture;
        }
        // The graphic is assigned before the null check, so a failed copy leaves the image with no
        // texture.
        m_Graphic.texture = m_PlaybackMovieTexture;
        if (m_PlaybackMovieTexture == null)
        {
            Debug.LogError("MovieTexture invalid");
            return;
        }
        m_PlaybackMovieTexture.loop = m_Loop;
        m_PlaybackMovieTexture.Play();
    }

    void OnDisable()
    {
        if (m_SharedInstance == false)
        {
            // Unity's object bool check is also false for an already destroyed texture.
            if(m_PlaybackMovieTexture)
            {
                Destroy(m_PlaybackMovieTexture);
            }
        }
        m_PlaybackMovieTexture = null;
    }
}
