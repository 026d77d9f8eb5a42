/*
 * Alert message form that adds a localized OK button label.
 */
namespace DirectorySync;

public class AlertForm : MessageForm
{
    public LocalizedText OKButton { get; set; }
}
