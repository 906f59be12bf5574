using UnityEngine;

/// <summary>
/// An animator value being blended: after m_Delay seconds it moves from m_From to m_To over
/// m_Time seconds.
/// </summary>
public class BlendAnimValue
{
    public HashString m_Name;
    public float m_From;
    public float m_To;
    public float m_Time;
    public float m_Delay;
    private float m_Elapsed;

    public BlendAnimValue(HashString _name, float _from, float _to, float _time, float _delay)
    {
        m_Name = _name;
        m_From = _from;
        m_To = _to;
        m_Time = _time;
        m_Delay = _delay;
        m_Elapsed = 0f;
    }

    /// <summary>
    /// Advances by _dt and gives the value now; true once the blend has reached m_To.
    /// </summary>
    public bool Update(float _dt, out float _value)
    {
        m_Elapsed += _dt;
        float t = m_Time > 0f ? Mathf.Clamp01((m_Elapsed - m_Delay) / m_Time) : (m_Elapsed >= m_Delay ? 1f : 0f);
        _value = Mathf.Lerp(m_From, m_To, t);
        return t >= 1f;
    }
}
