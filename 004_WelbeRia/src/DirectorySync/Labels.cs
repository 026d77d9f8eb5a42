/*
 * Holds three mutable static strings, shared process-wide and null until assigned.
 */
namespace DirectorySync;

public class Labels
{
	public static string PrimaryText;
	public static string SecondaryText;
	public static string TertiaryText;
}
