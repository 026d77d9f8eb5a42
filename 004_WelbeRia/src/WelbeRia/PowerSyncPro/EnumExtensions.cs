/*
 * Reads metadata attached to enum members by reflection: a field's DisplayNameAttribute or
 * DescriptionAttribute, and whether a value is a defined member. A value with no named member
 * gives null from GetAttribute and its plain ToString text from GetDescription.
 */
#nullable enable
using System;
using System.Linq;

namespace WelbeRia.PowerSyncPro;
public static class EnumExtensions
{
    public static TAttribute? GetAttribute<TAttribute>(this Enum value) where TAttribute : Attribute
    {
        Type type = value.GetType();
        // GetName returns null for a value that matches no named member, such as (Color)99, and
        // the method then returns null without looking up a field.
        string? name = Enum.GetName(type, value);

        return name == null
            ? null
            : type.GetField(name)!
                .GetCustomAttributes(false)
                .OfType<TAttribute>()
                .SingleOrDefault();
    }
    public static string? GetDisplayName(this Enum @enum)
    {
        var attribute = @enum.GetAttribute<DisplayNameAttribute>();
        return attribute?.Name;
    }

    public static bool IsValid<T>(this T @enum) where T : Enum => Enum.IsDefined(typeof(T), @enum);

    public static string GetDescription(this Enum enumValue)
    {
        // For an undefined value, ToString gives the number, such as "99", so GetField finds
        // nothing and that text is returned.
        var fi = enumValue.GetType().GetField(enumValue.ToString());

        if (fi == null)
        {
            return enumValue.ToString();
        }

        return Attribute.GetCustomAttribute(fi, typeof(System.ComponentModel.DescriptionAttribute)) is System.ComponentModel.DescriptionAttribute attribute
            ? attribute.Description
            : enumValue.ToString();

    }
}
