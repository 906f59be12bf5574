using UnityEngine;

public interface ITrackerQuery
{
    /// <summary>
    /// Raise this when the tracker needs to refresh its display.
    /// </summary>
    event System.EventHandler TrackerDirty;

    /// <summary>
    /// HideTracker takes priority over the other checks.
    /// </summary>
    bool ShouldTrackerBeVisible();

    bool ShowAndFadeTrackerOnMouseOver();
    bool ShowAndFadeTrackerOnStatusChange();
    /// <summary>
    /// Tells whether this AI event should make the tracker show briefly and then fade.
    /// </summary>
    bool ShowAndFadeTrackerOnAiEvent(AIEventNotification aiEvent);

    /// <summary>
    /// Called to check if this object overrides any tracker state.
    /// </summary>
    /// <returns>If this object wants the tracker to be hidden.</returns>
    bool HideTracker();
}
