/*
 * Holds one static DefaultText string, which is null until assigned.
 */
namespace DirectorySync;

public class AppInfo
{
    public static string DefaultText;
}
