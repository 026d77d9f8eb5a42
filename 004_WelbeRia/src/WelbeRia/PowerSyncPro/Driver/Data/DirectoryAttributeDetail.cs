/*
 * Mutable description of one directory attribute for an object type: its name, data type and flags
 * for single value, write denial, linking and Exchange Online, plus an identifier.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public class DirectoryAttributeDetail
    {
        public ObjectType ObjectType { get; set; }

        public string AttributeName { get; set; }

        public string DataType { get; set; }

        public bool IsSingleValue { get; set; }

        public bool DenyWrite { get; set; }

        public bool IsLinked { get; set; }

        public bool IsExchangeOnline { get; set; }

        public string Identifier { get; set; }
    }
}
