/*
 * BaseForm holds a title, and MessageForm adds a localized window title and main message.
 */
namespace DirectorySync;

public class BaseForm
{
    /// <summary>
    /// Title without spaces, so "Log In" gives "LogIn". A null Title throws.
    /// </summary>
    public string CompactName => Title.Replace(" ", "");

    public string Title { get; set; }
}

public class MessageForm : BaseForm
{
    public LocalizedText WindowTitle { get; set; }

    public LocalizedText MainMessage { get; set; }
}
