/// <summary>
/// One card of a group's spawn deck: the enemy it spawns, and the range of progression (inclusive)
/// in which it may be drawn.
/// </summary>
public class SpawnCard
{
    public SpawnManager_EnemyEntry m_Enemy;
    public float m_MinProgression;
    public float m_MaxProgression;

    public SpawnCard(SpawnManager_EnemyEntry _enemy, float _minProgression, float _maxProgression)
    {
        m_Enemy = _enemy;
        m_MinProgression = _minProgression;
        m_MaxProgression = _maxProgression;
    }
}
