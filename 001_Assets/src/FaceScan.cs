/*
 * Plays a randomized scan animation on a UI Image over an AIEntity for a random 3 to 8 seconds, or
 * 0.5 seconds if the entity was already scanned. When time runs out it marks the entity scanned
 * and destroys its own GameObject. m_AIEntity must be assigned before Start. Start increments the
 * entity's m_ActiveScans and OnDisable decrements it. Despawn and Killed events end the scan early
 * through the same teardown.
 */
using UnityEngine;

public class FaceScan : MonoBehaviour
{
    private const float m_FrameDuration = (1f/20f); // 20 frames per second

    public AIEntity m_AIEntity;
    float m_Timer;
    float m_ScanTime;
    public Sprite[] m_Sprites;
    UnityEngine.UI.Image m_Image;

    private int m_spriteIndex;
    private float m_StartFrameTime;

    // Use this for initialization
    void Start()
    {
        m_StartFrameTime = Time.time;

        m_Image = GetComponent<UnityEngine.UI.Image>();

        // Random.value lies in [0, 1], so the scan lasts between 3 and 8 seconds.
        m_ScanTime = Random.value * 5f + 3f;

        ++m_AIEntity.m_ActiveScans;
        m_AIEntity.RegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallback);
        m_AIEntity.RegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallback);

        if ( m_AIEntity.HasBeenScanned )
        {
            m_ScanTime = 0.5f;
        }

        if (m_Sprites != null && m_Sprites.Length > 0)
        {
            m_spriteIndex = Random.Range(0, m_Sprites.Length - 1);
        }
    }

    public void AIEntityEventCallback(AIEntity _target, AIEventNotification _event)
    {
        Destructor();
    }

    private float TotalElapsedForFrame()
    {
        return Time.time - m_StartFrameTime;
    }

    // Update is called once per frame
    void Update()
    {
        if(m_AIEntity == null)
        {
            Destructor();
            return;
        }

        if (m_Image != null && m_Sprites != null && m_Sprites.Length > 0)
        {
            m_spriteIndex++;
            if (m_spriteIndex >= m_Sprites.Length)
            {
                m_spriteIndex = 0;
            }

            // Swaps are limited by time, not by frame count: at 60 fps, more than 0.05 seconds
            // passes only every third or fourth frame.
            if (TotalElapsedForFrame() > m_FrameDuration)
            {
                m_StartFrameTime = Time.time;
                m_Image.sprite = m_Sprites[Random.Range(0, m_Sprites.Length - 1)];
            }
        }

        m_Timer += Time.deltaTime;
        if(m_Timer > m_ScanTime)
        {
            // Remote clients only close the overlay. The scanned flag is set on the other side.
            if (!SrNetworkManager.RemoteClient)
            {
                m_AIEntity.HasBeenScanned = true;
            }
            Destructor();
        }
    }

    /// <summary>
    /// Unregisters both callbacks before destroying the object so the entity holds no handlers
    /// pointing at it.
    /// </summary>
    void Destructor()
    {
        m_AIEntity.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventCallback);
        m_AIEntity.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventCallback);
        Manager.Destroy(gameObject);
    }

    /// <summary>
    /// Pairs with the increment in Start. Destroying the GameObject disables the component, so
    /// every way of ending the scan reaches this.
    /// </summary>
    void OnDisable()
    {
        if (m_AIEntity != null)
        {
            --m_AIEntity.m_ActiveScans;
        }
    }
}
