using UnityEngine;

/// <summary>
/// Plays one sound on its object while it is enabled: optionally looped, stopped on disable,
/// disabling its object when the sound ends, and destroyed when the game resets.
/// </summary>
public class SimpleAudioPlayer : MonoBehaviour
{
    public SECTR_AudioCue m_Sound;
    public bool m_LoopSound;
    public bool m_StopOnDisable = true;
    public bool m_StopImmediately;
    public float m_Volume = 1f;
    public bool m_DisableOnEnd;
    public bool m_DestroyOnReset;

    private SECTR_AudioCueInstance m_Instance;
    private bool m_Playing;

    void Awake()
    {
        SaveGame.OnReset += OnReset;
    }

    void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;
    }

    void OnEnable()
    {
        if (m_Sound != null)
        {
            m_Instance = SECTR_AudioSystem.Play(m_Sound, transform, Vector3.zero, m_LoopSound);
            m_Instance.Volume = m_Volume;
            m_Playing = true;
        }
    }

    void OnDisable()
    {
        if (m_Playing && m_StopOnDisable)
        {
            m_Instance.Stop(m_StopImmediately);
        }
        m_Playing = false;
    }

    void Update()
    {
        if (m_Playing && !m_Instance.Active)
        {
            m_Playing = false;
            if (m_DisableOnEnd)
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void OnReset(int pass, bool lastPass)
    {
        if (pass == 0 && m_DestroyOnReset)
        {
            Destroy(gameObject);
        }
    }
}
