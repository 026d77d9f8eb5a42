/*
 * Marks a field with one display name, which EnumExtensions.GetDisplayName reads back for enum
 * values.
 */
using System;

namespace WelbeRia.PowerSyncPro;
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class DisplayNameAttribute : Attribute
{
    public string Name { get; private set; }

    public DisplayNameAttribute(string name)
    {
        Name = name;
    }
}
