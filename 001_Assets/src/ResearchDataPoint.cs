/*
 * Holds one serializable snapshot of a research rate, a time value, current progress and cost, all
 * set by the constructor and read back through properties, of which only the rate has a setter.
 */
using System;
using UnityEngine;

[System.Serializable]
public struct ResearchDataPoint
{
    public float m_ResearchProgressPerSecond;
    public float m_Time;
    public float m_CurrentProgress;
    public float m_ResearchCost;

    public ResearchDataPoint(float researchProgressPerSecond, float time, float progress, float cost)
    {
        this.m_ResearchProgressPerSecond = researchProgressPerSecond;
        this.m_Time = time;
        this.m_CurrentProgress = progress;
        this.m_ResearchCost = cost;
    }

    /// <summary>
    /// As this is a struct, setting the rate changes only the copy it is called on.
    /// </summary>
    public float ResearchProgressPerSecond
    {
        get { return m_ResearchProgressPerSecond; }
        set { m_ResearchProgressPerSecond = value; }
    }

    public float Time
    {
        get { return m_Time; }
    }

    public float CurrentProgress
    {
        get { return m_CurrentProgress; }
    }

    public float ResearchCost
    {
        get { return m_ResearchCost; }
    }
}
