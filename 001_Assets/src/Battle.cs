/// <summary>
/// A fight that an AI is taking part in (AIEntity.m_Battle, null when not fighting). No file reads
/// anything from it yet; FactionManager.IsAlly takes one to judge allies within a fight.
/// </summary>
public class Battle
{
}
