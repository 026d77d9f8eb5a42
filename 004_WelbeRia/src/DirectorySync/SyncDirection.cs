/*
 * Lists sync directions, each tagged with its own name; Both's value 3 equals Source plus Target.
 */
namespace DirectorySync
{
    public enum SyncDirection
    {
        [FieldName("None")]
        None = 0,

        [FieldName("Source")]
        Source = 1,

        [FieldName("Target")]
        Target = 2,

        [FieldName("Both")]
        Both = 3
    }
}
