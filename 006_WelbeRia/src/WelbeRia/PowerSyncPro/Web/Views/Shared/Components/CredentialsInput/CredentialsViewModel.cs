/*
 * Holds the settings for a username and password input pair, as filled by
 * CredentialsInputViewComponent and passed to its view.
 */
namespace WelbeRia.PowerSyncPro.Web.Views.Shared.Components.CredentialsInput;

public class CredentialsViewModel
{
    public string Prefix { get; set; }
    public bool IsViewOnly { get; set; }
    public bool IsDisabled { get; set; }
    public string UsernameValue { get; set; }
    public string UsernameLabel { get; set; }
    public string PasswordLabel { get; set; }
    public string UsernamePlaceholder { get; set; }
    public string PasswordPlaceholder { get; set; }
    /// <summary>
    /// Copied from the wasPasswordPreviouslySet argument, which is false when the caller leaves it
    /// out.
    /// </summary>
    public bool WasPasswordPreviouslySet { get; set; }
}
