/*
 * Sets integer animation values on the interacting entity when an interaction starts, ends or is
 * cancelled, based on a list of entries configured on the component. Awake builds each entry's
 * hash from its name once. The three interaction callbacks then pass that hash and the entry's
 * value for that event to the entity. Interaction is always allowed, and this component never ends
 * an interaction early.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class BI_AnimInt : MonoBehaviour, BasicInteractable.IBasicInteractableExtension
{
	[Serializable]
	public class AnimData
	{
		public string					m_Anim					= string.Empty;
		public HashString				m_AnimHash;
		
		public bool						m_ChangeOnStart;
		public int						m_ValueOnStart;
		
		public bool						m_ChangeOnEnd;
		public int						m_ValueOnEnd;
		
		public bool						m_ChangeOnCancel;
		public int						m_ValueOnCancel;
	}
	
	public List<AnimData>       m_Anims;
	
	private void Awake()
	{
		// Must run before any interaction callback, because those callbacks pass m_AnimHash rather
		// than the name.
		foreach(AnimData a in m_Anims)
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
		foreach(AnimData a in m_Anims)
		{
			if(a.m_ChangeOnStart)
			{
				aie.SetAnimValueInt(a.m_AnimHash, a.m_ValueOnStart, false);
			}
		}
	}

	public void  InteractionLogic(AIEntity aie)
	{
	}

	public void  InteractionEnd(AIEntity aie)
	{
		foreach(AnimData a in m_Anims)
		{
			if(a.m_ChangeOnEnd)
			{
				aie.SetAnimValueInt(a.m_AnimHash, a.m_ValueOnEnd, false);
			}
		}
	}

	public void  InteractionCancel(AIEntity aie)
	{
		foreach(AnimData a in m_Anims)
		{
			if(a.m_ChangeOnCancel)
			{
				aie.SetAnimValueInt(a.m_AnimHash, a.m_ValueOnCancel, false);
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
