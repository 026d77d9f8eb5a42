/*
 * Defines a FieldNameAttribute for enum fields and reflection helpers that read attributes from
 * the field behind an enum value. GetFieldName uses GetAttribute, which finds the field by its
 * enum name and returns null when the value has no named member, such as an undefined number.
 */
using System;
using System.Linq;

namespace DirectorySync;

[AttributeUsage(AttributeTargets.Field)]
public class FieldNameAttribute : Attribute
{
	public string Name { get; private set; }

	public FieldNameAttribute(string name)
	{
		Name = name;
	}
}
public static class EnumExtensions
{
	public static TAttribute GetAttribute<TAttribute>(this System.Enum enumValue) where TAttribute : Attribute
	{
		Type type = enumValue.GetType();
		string name = Enum.GetName(type, enumValue);
		if (name == null)
		{
			return null;
		}
		// SingleOrDefault throws if the field carries more than one attribute of the requested
		// type.
		return type.GetField(name).GetCustomAttributes(inherit: false).OfType<TAttribute>().SingleOrDefault();
	}

	public static string GetFieldName(this System.Enum enumValue)
	{
		FieldNameAttribute fieldNameAttribute = GetAttribute<FieldNameAttribute>(enumValue);
		if (fieldNameAttribute == null)
		{
			return null;
		}
		return fieldNameAttribute.Name;
	}

	public static bool IsDefinedValue<TEnum>(this TEnum enumValue) where TEnum : Enum
	{
		return Enum.IsDefined(typeof(TEnum), enumValue);
	}

	public static string GetDescription(this System.Enum enumValue)
	{
		// Unlike GetAttribute, an undefined value falls back to its ToString text, such as a
		// number, rather than null.
		System.Reflection.FieldInfo field = enumValue.GetType().GetField(enumValue.ToString());
		if (field == null)
		{
			return enumValue.ToString();
		}
		if (Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute)) is System.ComponentModel.DescriptionAttribute descriptionAttribute)
		{
			return descriptionAttribute.Description;
		}
		return enumValue.ToString();
	}
}
