using UnityEngine;

/// <summary>
/// A VIP that the spawn manager can make: an enemy entry with the icon shown for it on the tracker.
/// </summary>
[System.Serializable]
public class SpawnManager_VIPEntry : SpawnManager_EnemyEntry
{
    public Sprite m_TrackerIconSprite;

    public Sprite TrackerIconSprite
    {
        get
        {
            return m_TrackerIconSprite;
        }
    }
}
