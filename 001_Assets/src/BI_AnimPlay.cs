/*
 * Plays named clips on legacy Animation components when an interaction starts, ends or is
 * cancelled. Each entry names its own target Animation and clip, so one component can drive
 * several objects. The interaction callbacks walk the list in order and hand each entry flagged
 * for that event to DoAnim, which either plays the clip at once or queues it behind what is
 * already playing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class BI_AnimPlay : MonoBehaviour, BasicInteractable.IBasicInteractableExtension
{
    [Serializable]
    public class AnimData
    {
        public UnityEngine.Animation m_TargetObject;

        public string m_Anim = string.Empty;
        public HashString m_AnimHash;
        public bool m_Queue;

        public bool m_ChangeOnStart;

        public bool m_ChangeOnEnd;

        public bool m_ChangeOnCancel;
    }

    public List<AnimData> m_Anims;

    private void Awake()
    {
        foreach (AnimData a in m_Anims)
        {
            a.m_AnimHash = new HashString(a.m_Anim);
        }
    }

    // Basic Interactable functions
    public bool IsInteractable(AIEntity aie)
    {
        return true;
    }

    public void  InteractionStart(AIEntity aie)
    {
        // Entries run in list order, so two queued entries for the same Animation on one event
        // play one after the other.
        foreach (AnimData a in m_Anims)
        {
            if (a.m_ChangeOnStart)
            {
                DoAnim(a);
            }
        }
    }

    /// <summary>
    /// Play starts the clip at once and by default stops others in the same layer, while PlayQueued
    /// waits for the current clips to finish; m_TargetObject must be assigned or the call throws.
    /// </summary>
    private void DoAnim(BI_AnimPlay.AnimData a)
    {
        if (!a.m_Queue)
            a.m_TargetObject.Play(a.m_Anim);
        else
            a.m_TargetObject.PlayQueued(a.m_Anim);
    }

    public void  InteractionLogic(AIEntity aie)
	{
	}

    public void  InteractionEnd(AIEntity aie)
	{
        foreach (AnimData a in m_Anims)
        {
            if (a.m_ChangeOnEnd)
            {
                DoAnim(a);
            }
        }
	}

	public void  InteractionCancel(AIEntity aie)
	{
        foreach (AnimData a in m_Anims)
        {
            if (a.m_ChangeOnCancel)
            {
                DoAnim(a);
            }
        }
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void  ApplyNonInteractive()
	{
	}
}
