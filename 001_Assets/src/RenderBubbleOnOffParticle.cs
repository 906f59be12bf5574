using UnityEngine;

//! This class utilized the particle feature to create the expanding 
//! bubble around active pistols. 
public class RenderBubbleOnOffParticle : MonoBehaviour
{
    [System.Flags]
    public enum VisFlags
    {
        VentOn = 1 << 0,
        RenderBubbleOn = 1 << 1,
        /// <summary>
        /// Both is the combined mask; the particles play only while both flags are set.
        /// </summary>
        Both = VentOn + RenderBubbleOn
    }

    int m_Flags;

    // Particle System.
    public ParticleSystem m_ParticleSystem;

    public void SetVisFlags(VisFlags _flag)
    {
        // Flags accumulate; setting one flag never clears the other.
        m_Flags |= (int)_flag;

        if ((m_Flags & (int)VisFlags.Both) == (int)VisFlags.Both)
            m_ParticleSystem.Play();
        else
            m_ParticleSystem.Stop();
    }

    /// <summary>
    /// Clears the vis flags, and will turn off the venting if neccessary
    /// </summary>
    public void ClearVisFlags(VisFlags _flag)
    {
        //! remove this flag.
        m_Flags &= ~(int)_flag;

        if ((m_Flags & (int)VisFlags.Both) == (int)VisFlags.Both)
            m_ParticleSystem.Play();
        else
            m_ParticleSystem.Stop();
    }
};
