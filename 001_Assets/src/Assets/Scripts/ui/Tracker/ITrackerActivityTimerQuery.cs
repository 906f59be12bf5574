using UnityEngine;

namespace Assets.Scripts.ui.Tracker
{
    /// <summary>
    /// An activity with a circular timer on the entity tracker: a null sprite means no activity.
    /// </summary>
    public interface ITrackerActivityTimerQuery
    {
        Sprite GetActivityTimerIconSprite();

        /// <summary>
        /// Progress from 0 to 1.
        /// </summary>
        float GetActivityProgress();
    }
}
