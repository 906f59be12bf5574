/// <summary>
/// Text helpers.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// The text with its spaces made non-breaking, so UI text doesn't wrap inside it.
    /// </summary>
    public static string ToNbs(this string text)
    {
        return text.Replace(' ', '\u00A0');
    }
}
