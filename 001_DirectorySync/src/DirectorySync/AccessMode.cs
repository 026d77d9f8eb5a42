namespace DirectorySync
{
    public enum AccessMode : int
    {
        Disabled = 0,
        Basic = 1,
        Standard = 2,
        Full = 3,
    }
}
