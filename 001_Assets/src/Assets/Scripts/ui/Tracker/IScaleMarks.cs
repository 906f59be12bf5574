namespace Assets.Scripts.ui.Tracker
{
    /// <summary>
    /// Segment marks drawn over a status bar.
    /// </summary>
    public interface IScaleMarks
    {
        float Segments { get; set; }
    }
}
