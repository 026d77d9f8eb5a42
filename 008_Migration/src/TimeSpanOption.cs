/*
 * Pairs a time span with an optional label for display.
 */
namespace Migration;

public class TimeSpanOption
{
    public TimeSpan Value { get; set; }
    public string? DisplayName { get; set; }
}
