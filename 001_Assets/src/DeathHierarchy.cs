/*
 * Links Health components into a graph: Death force-kills every listed child, while
 * MSG_Regenerate, or the first pass of a save reset, revives every listed parent. The reset
 * handler is added in Awake and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(Health))]
public class DeathHierarchy : MonoBehaviour 
{
    public List<DeathHierarchy> m_Parents = new List<DeathHierarchy>();
    public List<DeathHierarchy> m_Children = new List<DeathHierarchy>();

    public void Death()
    {
        for (int i = 0; i < m_Children.Count; i++)
        {
            // RequireComponent on this class means each linked DeathHierarchy also carries a
            // Health, so the lookup finds one on any live entry.
            m_Children[i].GetComponent<Health>().ForceKill(false, false);
        }
    }

    public void MSG_Regenerate(float val)
    {
        for (int i = 0; i < m_Parents.Count; i++)
        {
            m_Parents[i].GetComponent<Health>().Revive(false);
        }
    }

    void Awake()
    {
        SaveGame.OnReset += OnReset;
    }

    void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;
    }

    void OnReset(int pass,bool lastPass)
    {
        if (pass == 0)
        {
            MSG_Regenerate(0);
        }
    }
}
