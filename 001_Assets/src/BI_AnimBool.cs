/*
 * Sets boolean animation values on an interacting entity at interaction start, end or cancel. Each
 * AnimData entry chooses, per phase, whether to change its value and to what.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class BI_AnimBool : MonoBehaviour, BasicInteractable.IBasicInteractableExtension
{
    [Serializable]
    public class AnimData
    {
        public string m_Anim = string.Empty;
        public HashString m_AnimHash;

        public bool m_ChangeOnStart;
        public bool m_ValueOnStart;
        public bool m_ChangeOnEnd;
        public bool m_ValueOnEnd;
        public bool m_ChangeOnCancel;
        public bool m_ValueOnCancel;
    }
    public List<AnimData> m_Anims;

    private void Awake()
    {
        // Names are hashed once here and every phase uses the hash, so changing m_Anim after Awake
        // has no effect.
        foreach(AnimData a in m_Anims)
        {
            a.m_AnimHash = new HashString(a.m_Anim);
        }
    }
    

    public bool IsInteractable(AIEntity aie)
    {
        return true;
    }

    public void InteractionStart(AIEntity aie)
    {
        foreach (AnimData a in m_Anims)
        {
            // Entries with this phase's flag off leave their parameter untouched.
            if (a.m_ChangeOnStart)
            {
                aie.SetAnimValue(a.m_AnimHash, a.m_ValueOnStart, false);
            }
        }
    }

    public void InteractionLogic(AIEntity aie)
    {
        // nothing to do;
    }

    public void InteractionEnd(AIEntity aie)
    {
        foreach (AnimData a in m_Anims)
        {
            if (a.m_ChangeOnEnd)
            {
                aie.SetAnimValue(a.m_AnimHash, a.m_ValueOnEnd, false);
            }
        }
    }

    public void InteractionCancel(AIEntity aie)
    {
        // Cancel uses its own flags, so an aborted interaction can leave values that differ from a
        // finished one.
        foreach (AnimData a in m_Anims)
        {
            if (a.m_ChangeOnCancel)
            {
                aie.SetAnimValue(a.m_AnimHash, a.m_ValueOnCancel, false);
            }
        }
    }

    public bool ShouldFinishInteraction(AIEntity aie)
    {
        return false;
    }

    public void ApplyNonInteractive()
    {
        // nothing to do;
    }
}
