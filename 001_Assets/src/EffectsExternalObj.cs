/*
 * Represents one effect that another transform has requested on an Effects owner. While it has not
 * timed out it contributes its effect's bit to the owner's mask. On Remove it marks itself timed
 * out, destroys its GameObject, and has the owner rescan interfaces and refresh its effects one
 * frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


#region IEffectCanHazSome
public class EffectsExternalObj : MonoBehaviour, IEffectCanHazSome
{
	Effects m_EffectsOwner;
	public Transform m_OriginalOwner;
	public EffectManager.EffectID m_Effect;
	bool m_TimedOut;

	public Effects EffectsOwner
	{
		get
		{
			return m_EffectsOwner;
		}
		set
		{
			m_EffectsOwner = value;

			if(m_EffectsOwner != null)
			{ 
				m_EffectsOwner.StartCoroutine(RefreshFX(m_EffectsOwner));
			}
		}
	}

	public void GetFXIDsMask(ref System.Collections.BitArray mask)
	{
		// OR-ing keeps bits set by other sources, and a timed-out object adds nothing.
		mask[(int)m_Effect] |= !m_TimedOut;
	}

	internal void SetTimeOut(float timeOut)
	{
		StartCoroutine(TimeOut(timeOut));
	}

	IEnumerator TimeOut(float time)
	{
		yield return new WaitForSeconds(time);
		if(this != null)
		{
			Remove();
		}
	}
	public void Remove()
	{
		m_TimedOut = true;

		if(gameObject != null)
		{
			Manager.Destroy(gameObject);
		}

		if(m_EffectsOwner != null)
		{
			m_EffectsOwner.StartCoroutine(RefreshFX(m_EffectsOwner));
		}
	}

	IEnumerator RefreshFX(Effects effectsOwner)
	{
		yield return null;

		effectsOwner.UpdateEffectsInterfaces();
		effectsOwner.UpdateFX();
	}
}
#endregion
