/*
 * Holds the string codes for attribute data types. Each value is its constant's name in lower
 * case, except Boolean, whose value is "bit".
 */
namespace WelbeRia.PowerSyncPro
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public static class AttributeDataTypes
    {
        public const string String = "string";
        public const string Text = "text";
        public const string MemberUid = "memberuid";
        public const string ObjectLink = "objectlink";
        public const string Int = "int";
        public const string Ignore = "ignore";
        public const string Guid = "guid";
        public const string DateTime = "datetime";
        public const string Boolean = "bit";
        public const string Binary = "binary";
        public const string BigInt = "bigint";
        public const string Double = "double";
        public const string Json = "json";
    }
}
