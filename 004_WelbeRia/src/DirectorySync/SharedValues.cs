/*
 * Holds one static label shared across the process, null until something assigns it.
 */
namespace DirectorySync;

public class SharedValues
{
	public static string? DefaultLabel;
}
