namespace Assets.Scripts.ui.LoadOut
{
    /// <summary>
    /// How an item slot shows: assignable now, usable by the agent but not yet assignable, or disabled.
    /// </summary>
    public enum SlotUiState
    {
        Enabled,
        Unavailable,
        Disabled
    }
}
