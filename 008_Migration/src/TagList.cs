namespace Migration
{
    internal sealed class TagList
    {
        internal static System.Collections.Generic.List<System.ValueTuple<string, string>> Pairs;
    }
}
