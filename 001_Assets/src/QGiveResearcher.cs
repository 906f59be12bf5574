/*
 * Adds m_ResearcherCount researchers one at a time; a count of zero or less adds none.
 */
using System;

[Serializable]
public class QGiveResearcher : QBase
{
  public int m_ResearcherCount = 1;

  protected override void PerformAction()
  {
    for (int index = 0; index < this.m_ResearcherCount; ++index)
      ProgressionManager.Get().AddResearcher(1);
  }
}
