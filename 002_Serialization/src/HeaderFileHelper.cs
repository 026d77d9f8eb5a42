namespace Serialization;

/// <summary>
/// Names of the files in a change folder (<c>&lt;usn&gt;-&lt;requestId&gt;</c>) that the domain controller's password
/// filter writes: the initial header <c>.header</c> with <c>.header.sig</c>, the object id <c>.dat</c>, and one token
/// per receiving agent (<c>&lt;agentId&gt;</c>, <c>&lt;agentId&gt;.sig</c>). The agent adds the translated headers
/// <c>&lt;agentId&gt;[.n].header</c> with <c>.sig</c> and <c>.v</c>.
/// </summary>
internal static class HeaderFileHelper
{
    public const string InitialHeaderFileName = ".header";
    public const string HeaderFilePattern = "*.header";

    public static bool IsInitialHeaderFile(string headerFile) =>
        string.Equals(Path.GetFileName(headerFile), InitialHeaderFileName, StringComparison.OrdinalIgnoreCase);
}
