/*
 * Holds localized text for a login dialog built on MessageForm. It covers labels, buttons, a logo,
 * a username placeholder, and titles and messages for invalid input and credential cache failures.
 */
using System.Diagnostics.CodeAnalysis;

namespace DirectorySync;

[SuppressMessage("ReSharper", "AllowUnassignedMembers")]
public class LoginForm : MessageForm
{
    public LocalizedText UsernameLabel { get; set; }
    public LocalizedText PasswordLabel { get; set; }
    public LocalizedText SaveButton { get; set; }
    public LocalizedText CancelButton { get; set; }
    public LocalizedText Logo { get; set; }
    public LocalizedText LoginText { get; set; }
    public LocalizedText UsernamePlaceholder { get; set; }
    public LocalizedText InvalidInputMessage { get; set; }
    public LocalizedText InvalidInputTitle { get; set; }
    public LocalizedText CredentialCacheFailureTitle { get; set; }
    public LocalizedText CredentialCacheFailureMessage { get; set; }
}
