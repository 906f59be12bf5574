/*
 * Gives one fillAmount, color and sprite API over an Image or SpriteRenderer found on the same
 * object in Awake. Setters write to each component present, and getters prefer the Image. Sprite
 * fill goes through a SliderSprite that scales the renderer along x. When neither component is
 * present, getters return 0, Color.clear or null.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Common API for SpriteRenderer and UnityEngine.UI.Image.
/// </summary>
public class SpriteCommon : MonoBehaviour
{
    SpriteRenderer m_SpriteRenderer;
    Image m_Image;
    SliderSprite m_SliderSprite;

    public float fillAmount
    {
        // The Image wins if both exist; the SliderSprite path is taken only for a sprite renderer.
        get { return m_Image != null ? m_Image.fillAmount : m_SpriteRenderer != null ? SliderSprite.fillAmount : 0; }
        set
        {
            if (m_Image != null)
            {
                m_Image.fillAmount = value;
            }
            if (m_SpriteRenderer != null)
            {
                SliderSprite.fillAmount = value;
            }
        }
    }
    public Color color
    {
        get { return m_Image != null ? m_Image.color : (m_SpriteRenderer != null ? m_SpriteRenderer.color : Color.clear); }
        set
        {
            if (m_Image != null)
            {
                m_Image.color = value;
            }
            if (m_SpriteRenderer != null)
            {
                m_SpriteRenderer.color = value;
            }
        }
    }
    public Sprite sprite
    {
        get { return m_Image != null ? m_Image.sprite : (m_SpriteRenderer != null ? m_SpriteRenderer.sprite : null); }
        set
        {
            if (m_Image != null)
            {
                m_Image.sprite = value;
            }

            if (m_SpriteRenderer != null)
            {
                m_SpriteRenderer.sprite = value;
            }
        }
    }

    // Lazy instantiation that caches the reference on first use.
    protected SliderSprite SliderSprite
    {
        get
        {
            // Reuses or adds a SliderSprite on the renderer's object. For example, setting fill to
            // 0.5 with max 1 gives value 0.5 and an x scale of 0.5.
            if (m_SliderSprite == null && m_SpriteRenderer != null)
            {
                m_SliderSprite = m_SpriteRenderer.GetComponent<SliderSprite>();
                if (m_SliderSprite == null)
                {
                    m_SliderSprite = m_SpriteRenderer.gameObject.AddComponent<SliderSprite>();
                }
                // These are overwritten even on an existing SliderSprite, so any maximum set on it
                // elsewhere is replaced by 1.
                m_SliderSprite.m_MaxValue = 1.0f;
                m_SliderSprite.m_Sprite = m_SpriteRenderer;
            }
            return m_SliderSprite;
        }
    }

    private void Awake()
    {
        // These are permitted to be null so consumers of this class must only use one or the other.
        m_SpriteRenderer = GetComponent<SpriteRenderer>();
        // Until Awake runs, both fields are null, so every getter returns its default and every
        // setter does nothing.
        m_Image = GetComponent<Image>();
    }
}
