/*
 * Pulses a rim weight on every material under a target. Update alternates 0.5 s on and 2 s off,
 * easing a blend at 2 per second and writing low + blend × (high − low) to _RimWeight. Start fixes
 * that range and sets _RimTint. FadeOutAndRemove switches to a one-second linear fade to zero and
 * then destroys the object.
 */
using UnityEngine;

public class FlashEmissive : MonoBehaviour, ICanSetTargetTransform
{

	private bool    m_IsOn = true;
    private float   m_Blend = 1f;

    public  float   m_LowValue;
    private float   m_ValueDif;

    public  float   m_HighValue = 3f;
    private float   m_TweenSpeed = 2f;
    private float   m_OnTime    = 0.5f;
    private float   m_OffTime   = 2f;
    private float   m_Timer     = 0f;

    private bool    m_FadeOutAndRemove = false;

    public Transform m_Target = null;
    public Color m_Color = Color.white;

    void Start()
    {
        if(m_Target == null) m_Target = transform;
        m_ValueDif = m_HighValue - m_LowValue;

        SetTarget(m_Target);
    }

    public void SetTarget(Transform t)
    {
        m_Target = t;
        UpdateVector4("_RimTint", m_Color);
    }

    void Update()
    {

        if ( m_FadeOutAndRemove )
        {
            FadeOutAndRemoveLogic ();
            return;
        }

        m_Timer -= Time.deltaTime;

        if ( m_Timer <= 0 )
        {
            m_IsOn = !m_IsOn;
            // Adding instead of assigning keeps the timer's overshoot, so phase lengths do not
            // drift with the frame rate.
            m_Timer += (!m_IsOn) ? m_OffTime : m_OnTime;
        }

        m_Blend = Mathf.Clamp01( m_Blend + Time.deltaTime * ((!m_IsOn) ? -m_TweenSpeed : m_TweenSpeed) );
        UpdateFloat( "_RimWeight", m_LowValue + m_Blend * m_ValueDif );
    }

    public void FadeOutAndRemove ()
    {
        if ( !m_FadeOutAndRemove )
        {
            m_FadeOutAndRemove = true;
            m_Timer = 1f;
            // Converts the blend into the absolute weight at that moment, so the fade scales down
            // from the current value.
            m_Blend = m_Blend * m_ValueDif + m_LowValue;
        }
    }

    void FadeOutAndRemoveLogic ()
    {
        m_Timer = Mathf.Max( 0, m_Timer - Time.deltaTime );
        UpdateFloat( "_RimWeight", m_Blend * m_Timer );

        if ( m_Timer <= 0 )
        {
            Destroy( gameObject );
        }
    }

    void UpdateFloat (string valName, float val)
    {
        Renderer[] rs = m_Target.gameObject.GetComponentsInChildren<Renderer>();
        for ( int j = 0; j < rs.Length; j++ )
        {
            // Renderer.materials returns instanced copies; they are assigned back after setting
            // the values.
            Material[] mats = rs[j].materials;
            for ( int i = 0; i < mats.Length; i++ )
            { 
                mats[i].SetFloat(valName, val);
            }
            rs[j].materials = mats;
        }
    }

    void UpdateVector4(string valName, Color c)
    {
        Renderer[] rs = m_Target.gameObject.GetComponentsInChildren<Renderer>();
        foreach (var r in rs)
        {
            Material[] mats = r.materials;
            foreach (var mat in mats)
                mat.SetColor(valName, c);
            r.materials = mats;
        }
    }
}
