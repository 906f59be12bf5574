/*
 * Sets an x-ray colour on this object's renderer through a PropertyBlockManager under the shader
 * property _XrayColor. Awake gets the manager, replaces the colour's alpha (1 for characters,
 * 0.005 otherwise) and applies it. Static helpers recolour every Xray under an object or add Xray
 * to each renderer that lacks one.
 */
using UnityEngine;

public class Xray : MonoBehaviour
{
    public Color m_Color = Color.white;

    protected PropertyBlockManager m_PropertyBlockManager;

    /// <summary>
    /// Caches the shader property id; -1 means it has not been looked up yet.
    /// </summary>
    static int _xrayPid = -1;

    public bool isCharacter = false;

    public static int XrayPid
    {
        get
        {
            {
                if (_xrayPid == -1)
                {
                    _xrayPid = Shader.PropertyToID("_XrayColor");
                }

                return _xrayPid;
            }
        }
    }

    public void Awake()
    {
        m_PropertyBlockManager = PropertyBlockManager.GetPropertyBlockManager(GetComponent<Renderer>());
        // The inspector colour's alpha is overwritten here.
        m_Color.a = GetAlpha();
        SetXrayColor(m_Color);
    }

    protected float GetAlpha()
    {
        if (isCharacter)
        {
            return 1;
        }

        return 0.005f;
    }

    public static void SetAllXrayColor(GameObject go, Color color, bool includeInactive = false)
    {
        var renderers = go.GetComponentsInChildren<Xray>(includeInactive);
        foreach (var xray in renderers)
        {
            xray.SetXrayColor(color);
        }
    }

    /// <summary>
    /// Only active renderers are found. Adding the component runs its Awake at once, which applies
    /// the default colour; SetXrayColor then replaces it with the given colour and its own alpha.
    /// </summary>
    public static void AddXrays(GameObject go, Color color)
    {
        var renderers = go.GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            var xray = renderer.GetComponent<Xray>();
            if (!xray)
            {
                xray = renderer.gameObject.AddComponent<Xray>();
            }

            xray.SetXrayColor(color);
        }
    }

    /// <summary>
    /// Needs Awake to have run first, since that is where m_PropertyBlockManager is set.
    /// </summary>
    public void SetXrayColor(Color color)
    {
        m_Color = color;
        m_PropertyBlockManager.SetColor(XrayPid, m_Color);

    }
}
