/*
 * Localized text for a snooze dialog built on MessageForm. It covers a start button, a snooze
 * label and button, and seven fixed durations from five minutes to one week.
 */
namespace DirectorySync;

public class SnoozeForm : MessageForm
{
    public LocalizedText StartButton { get; set; }
    public LocalizedText SnoozeLabel { get; set; }
    public LocalizedText SnoozeButton { get; set; }
    public LocalizedText Snooze5Minutes { get; set; }
    public LocalizedText Snooze15Minutes { get; set; }
    public LocalizedText Snooze30Minutes { get; set; }
    public LocalizedText Snooze1Hour { get; set; }
    public LocalizedText Snooze4Hours { get; set; }
    public LocalizedText Snooze1Day { get; set; }
    public LocalizedText Snooze1Week { get; set; }
}
