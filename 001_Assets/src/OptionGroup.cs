/// <summary>
/// The groups of the options menus; each has its own prefix for its text tokens in OptionNames.
/// </summary>
public enum OptionGroup
{
    None,
    General,
    GamePlay,
    Video,
    VideoResolution,
    VideoQuality,
    VideoAntiAliasing,
    VideoSsao,
    VideoSsr,
    Audio,
    Subtitles,
    CivPopulation,
    MultiplayerOptions,
    Dev
}
