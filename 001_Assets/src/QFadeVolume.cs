/*
 * Waits m_DelayBeforeFade seconds, then asks the AudioManager either to revert an earlier fade or
 * to fade music and SFX to the set levels over m_Time. It passes itself as the callback, so
 * FadeVolumeComplete can deactivate this object when m_DissableAfterFade is set.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class QFadeVolume : QBase, AudioManager.IFadeVolumeCallback
{
    public bool m_RevertVolume;
    public float m_DelayBeforeFade = 0;
    
    [Range(0, 1)]
    public float m_MusicVolume = 1;
    [Range(0, 1)]
    public float m_SFXVolume = 1;
    public float m_Time = 1;
    public bool m_DissableAfterFade = true;

    protected override void PerformAction()
    {
        base.PerformAction();

        StartCoroutine(FadeVolume());
    }

    public IEnumerator FadeVolume()
    {
        yield return new WaitForSeconds(m_DelayBeforeFade);
        if (m_RevertVolume)
        {
            AudioManager.Get().RevertFadeVolume(m_Time, this);
        }
        else
        {
            AudioManager.Get().FadeVolume(m_Time, m_MusicVolume, m_SFXVolume, this);
        }
    }

    public void FadeVolumeComplete()
    {
        if (m_DissableAfterFade) gameObject.SetActive(false);
    }
}
