/*
 * One object read from a directory: its type, name, parent path, unique id and a multi-valued
 * attribute map that AddAttributeValues fills.
 */
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Driver.Data
{
    public class ImportedDirectoryObject
    {
        public ObjectType ObjectType { get; set; }


        public string Name { get; set; }

        public string ParentContainerPath { get; set; }

        public string ObjectUid { get; set; }

        /// <summary>
        /// Get-only and created with the object, so it is never null; callers change its contents,
        /// not the reference.
        /// </summary>
        public ObjectAttributeValues AttributeValues { get; } = new ObjectAttributeValues();

        public ImportedDirectoryObject(ObjectType objectType, string name, string parentContainerPath, string objectUid)
        {
            ObjectType = objectType;
            Name = name;
            ParentContainerPath = parentContainerPath;
            ObjectUid = objectUid;
        }

        /// <summary>
        /// Appends to any list already stored under the name, so values merge rather than replace
        /// and duplicates stay; adding [a] then [b] under "mail" leaves [a, b]. Names match
        /// case-sensitively, and a null values argument throws.
        /// </summary>
        public void AddAttributeValues(string attributeName, IEnumerable<object> values)
        {
            if (AttributeValues.TryGetValue(attributeName, out var existingValues))
            {
                existingValues.AddRange(values);
            }
            else
            {
                AttributeValues[attributeName] = new List<object>(values);
            }
        }
    }
}
