/*
 * Builds the mouse cursor image by rendering a dedicated camera that shows per-agent-class icons
 * and copying the result into a texture. Activating or deactivating an icon requests a render: an
 * idle component registers with CallbackManager and moves to turnOnCamera. Logic then enables the
 * camera, OnRenderImage reads the pixels and moves to applyingcursor, and the next Logic call
 * disables the camera and applies the texture if SetAsCursor is on. It then goes idle and
 * unregisters, or starts over when another request arrived in the meantime.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomCursor : MonoBehaviour, ICallback
{
    public Camera m_CursorCamera;
    public Texture2D m_CustomCursorTexture2D;

    enum RenderState
    {
        idle,
        turnOnCamera,
        rendering,
        applyingcursor
    }

    RenderState m_RenderState = RenderState.idle;

    /// <summary>
    /// m_SetAsCursor makes each finished render replace the system cursor; m_Rerender records a
    /// request made while a render was already in progress.
    /// </summary>
    bool m_SetAsCursor = false;
    bool m_Rerender = false;

    public Image m_SoldierSprite;
    public Image m_SupportSprite;
    public Image m_AssassinSprite;
    public Image m_HackerSprite;

    public bool IsDestroyed()
    {
        // Unity's overloaded equality treats a destroyed component as null, so this returns true
        // after destruction even though the reference still exists.
        if (this == null)
            return true;

        return false;
    }

    void Awake()
    {
        GetImage(AgentAI.AgentClass.Soldier).gameObject.SetActive(false);
        GetImage(AgentAI.AgentClass.Support).gameObject.SetActive(false);
        GetImage(AgentAI.AgentClass.Hacker).gameObject.SetActive(false);
        GetImage(AgentAI.AgentClass.Assassin).gameObject.SetActive(false);

        // The first render is requested 0.1 s after Awake rather than at once.
        CallbackManager.AddDelayCallback(UpdateCursorTexture, 0.1f, true);
    }

    Image GetImage(AgentAI.AgentClass aClass)
    {
        switch (aClass)
        {
            case AgentAI.AgentClass.Soldier: return m_SoldierSprite;
            case AgentAI.AgentClass.Support: return m_SupportSprite;
            case AgentAI.AgentClass.Assassin: return m_AssassinSprite;
            case AgentAI.AgentClass.Hacker: return m_HackerSprite;
            case AgentAI.AgentClass.NONE:
                break;
        }

        return null;
    }

    public void ActivateAgentIcon(AgentAI.AgentClass aClass, Sprite s)
    {
        Image image = GetImage(aClass);
        if (image != null)
        {
            image.gameObject.SetActive(true);

            if (s != null)
                image.sprite = s;
        }

        UpdateCursorTexture();
    }

    public void DeactivateAgentIcon(AgentAI.AgentClass aClass)
    {
        Image image = GetImage(aClass);

        if (image != null)
            image.gameObject.SetActive(false);

        UpdateCursorTexture();
    }

    void UpdateCursorTexture()
    {
        if (m_RenderState == RenderState.idle)
            CallbackManager.AddLogicCallback(this);

        // Requests made during a render merge into one extra pass, so several icon changes in a
        // row cost at most one more render.
        if (m_RenderState != RenderState.idle)
        {
            m_Rerender = true;
        }
        else
        {
            m_RenderState = RenderState.turnOnCamera;
        }
    }

    public void SetAsCursor()
    {
        m_SetAsCursor = true;

        // The hotspot sits 16 pixels right and 16 pixels down from the texture's top-left corner.
        Cursor.SetCursor(m_CustomCursorTexture2D, new Vector2(16, 16), CursorMode.Auto);
    }

    public void CancelSetAsCursor()
    {
        m_SetAsCursor = false;
    }

    public void Callback()
    {
        
    }

    public void Logic()
    {
        switch (m_RenderState)
        {
            case RenderState.idle:
                {
                    return;
                }
            case RenderState.turnOnCamera:
                {
                    m_CursorCamera.enabled = true;
                    m_RenderState = RenderState.rendering;

                    return;
                }
            case RenderState.rendering:
                {
                    return;
                }
            case RenderState.applyingcursor:
                {
                    m_CursorCamera.enabled = false;

                    if (m_SetAsCursor)
                    {
                        Cursor.SetCursor(m_CustomCursorTexture2D, new Vector2(16, 16), CursorMode.Auto);
                    }

                    if (m_Rerender)
                    {
                        m_RenderState = RenderState.turnOnCamera;
                    }
                    else
                    {
                        m_RenderState = RenderState.idle;

                        CallbackManager.RemoveLogicCallback(this);
                    }

                    m_Rerender = false;
                    return;
                }
        }
    }

    public void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        if (m_RenderState == RenderState.rendering)
        {
            RenderCursor();
        }
    }

    void RenderCursor()
    {
        // Each render makes a new linear texture of the same size and format without mipmaps,
        // replacing the previous texture object instead of writing into it.
        m_CustomCursorTexture2D = new Texture2D(m_CustomCursorTexture2D.width, m_CustomCursorTexture2D.height,
        m_CustomCursorTexture2D.format, false, true);

        m_CustomCursorTexture2D.ReadPixels(new Rect(0, 0, (float)m_CursorCamera.targetTexture.width, (float)m_CursorCamera.targetTexture.height), 0, 0);
        m_CustomCursorTexture2D.Apply();

        m_RenderState = RenderState.applyingcursor;
    }
}
