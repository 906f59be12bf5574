/*
 * Holds per-character minimum and maximum values for several traits, set in the inspector. Only
 * respectability has defaults, 0.5 to 1, and the constructor and Start do nothing.
 */
using UnityEngine;

//descriptive stats of the character
public class StatsBase : MonoBehaviour
{
    public float m_BraveryMin;
    public float m_BraveryMax;
    public float m_GritMin;
    public float m_GritMax;
    public float m_StrategicMin;
    public float m_StrategicMax;
    public float m_IntelligenceMin;
    public float m_IntelligenceMax;
    public float m_DedicationMin;
    public float m_DedicationMax;
    public float m_ExpendableMin;
    public float m_ExpendableMax;
    public float m_RespectabilityMin=0.5f;
    public float m_RespectabilityMax=1f;

    public StatsBase()
    {

    }
   
    public void Start()
    {
        
    }
}
