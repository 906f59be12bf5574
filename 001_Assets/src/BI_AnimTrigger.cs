/*
 * Fires animation triggers on the interacting entity when an interaction starts, ends or is
 * cancelled, once for each entry flagged for that event. Awake turns each entry's name into a hash
 * once, and the callbacks pass only that hash to the entity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class BI_AnimTrigger : MonoBehaviour, BasicInteractable.IBasicInteractableExtension
{
	[Serializable]
	public class AnimData
	{
		public string					m_Anim					= string.Empty;
		public HashString				m_AnimHash;
		
		public bool						m_ChangeOnStart;
		
		public bool						m_ChangeOnEnd;
		
		public bool						m_ChangeOnCancel;
	}
	
	public List<AnimData>       m_Anims;

	private void Awake()
	{
		// Every callback relies on this precomputed hash, so an entry added to m_Anims after Awake
		// never gets one from here.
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
				aie.SetAnimTrigger(a.m_AnimHash, false);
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
				aie.SetAnimTrigger(a.m_AnimHash, false);
			}
		}
	}

	public void  InteractionCancel(AIEntity aie)
	{
		foreach(AnimData a in m_Anims)
		{
			if(a.m_ChangeOnCancel)
			{
				aie.SetAnimTrigger(a.m_AnimHash, false);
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
