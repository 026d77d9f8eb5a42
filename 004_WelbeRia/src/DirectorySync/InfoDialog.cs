/*
 * Informational message form that adds a localized OK button label.
 */
namespace DirectorySync;

public class InfoDialog : MessageForm
{
    public LocalizedText OKButton { get; set; }
}
