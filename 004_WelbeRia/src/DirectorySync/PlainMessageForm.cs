/*
 * A MessageForm subtype that adds no members of its own.
 */
namespace DirectorySync;

public class PlainMessageForm : MessageForm
{
}
