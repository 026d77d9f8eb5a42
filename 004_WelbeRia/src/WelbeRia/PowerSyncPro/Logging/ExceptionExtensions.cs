/*
 * Flattens an exception chain into one string: the outer message first, then each inner
 * exception's message, joined by the delimiter, recursing until InnerException is null.
 */
using System.Text;

namespace WelbeRia.PowerSyncPro.Logging;

public static class ExceptionExtensions
{
    public static string ToUnwrappedMessageString(this Exception exception, string delimiter = " => ")
    {
        var stringbuilder = new StringBuilder();
        AppendMessage(stringbuilder, exception, delimiter);
        return stringbuilder.ToString();
    }

    private static void AppendMessage(StringBuilder sb, Exception ex, string delimiter)
    {
        sb.Append(ex.Message);

        // The delimiter goes only between messages, never after the last one.
        if (ex.InnerException != null)
        {
            sb.Append(delimiter);
            AppendMessage(sb, ex.InnerException, delimiter);
        }
    }
}
