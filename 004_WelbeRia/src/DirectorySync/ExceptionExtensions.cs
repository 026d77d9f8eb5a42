/*
 * Flattens an exception and its chain of inner exceptions into one string, outermost message
 * first, with a separator between messages.
 */
using System.Text;

namespace DirectorySync;

public static class ExceptionExtensions
{
    public static string ToFlatMessage(this Exception exception, string separator = " => ")
    {
        var builder = new StringBuilder();
        AppendMessages(builder, exception, separator);
        return builder.ToString();
    }

    /// <summary>
    /// Recurses once per InnerException level. For example, outer "A" wrapping "B" gives "A =&gt;
    /// B" with the default separator, and nothing follows the last message.
    /// </summary>
    private static void AppendMessages(StringBuilder builder, Exception exception, string separator)
    {
        builder.Append(exception.Message);
        if (exception.InnerException != null)
        {
            builder.Append(separator);
            AppendMessages(builder, exception.InnerException, separator);
        }
    }
}
