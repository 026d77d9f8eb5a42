/*
 * Confirmation message form that adds localized Yes and No button labels.
 */
namespace DirectorySync;

public class ConfirmForm : MessageForm
{
    public LocalizedText YesButton { get; set; }
    public LocalizedText NoButton { get; set; }
}
