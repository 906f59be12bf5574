using System;

[Serializable]
public class Relationship
{
	/// <summary>
	/// Compared against the faction manager's ally threshold.
	/// </summary>
	public float m_Like; //how much we like the faction overall
	public int m_KilledThem; //numbers of times we killed them
	public int m_KilledBy; //numbers of time we were killed by them
	public int m_ShotThem; //numbers of times we shot them
	public int m_ShotBy; //numbers of times we shot by them
}
