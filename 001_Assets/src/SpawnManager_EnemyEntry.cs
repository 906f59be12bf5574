using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An enemy that the spawn manager can make: its prefab, group and id (saved and sent over the
/// network as m_EnemyDataID), and how many cards it puts in its group's spawn deck, for which
/// range of progression.
/// </summary>
[System.Serializable]
public class SpawnManager_EnemyEntry
{
    public int m_UID;
    public string m_EnemyName;
    public Transform m_Prefab;
    public GroupID m_Group;
    public bool m_Spawnable = true;
    /// <summary>
    /// Cards of this enemy in the deck: the more, the more often it is drawn.
    /// </summary>
    public int m_CardCount = 1;
    public float m_MinProgression = 0f;
    public float m_MaxProgression = 1f;

    public List<SpawnCard> CreateCards()
    {
        List<SpawnCard> cards = new List<SpawnCard>();
        for (int i = 0; i < m_CardCount; i++)
        {
            cards.Add(new SpawnCard(this, m_MinProgression, m_MaxProgression));
        }
        return cards;
    }
}
