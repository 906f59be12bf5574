/// <summary>
/// The game HUD's entries in the audio manager's cues-by-name table (AudioManager.m_CuesByName).
/// </summary>
public static class GameHUD
{
    /// <summary>
    /// Index of the cue that plays while a scanner message shows; the music stays in combat while it plays.
    /// </summary>
    public const int ScannerMessageSound = 0;
}
