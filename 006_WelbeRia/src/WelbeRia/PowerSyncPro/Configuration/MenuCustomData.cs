namespace WelbeRia.PowerSyncPro.Configuration;

/// <summary>Custom data of the site's menus.</summary>
public static class ObjectSite
{
    public static readonly object Value = new();
}

public class ValueHolder<T>
{
    public ValueHolder(T value)
    {
        Value = value;
    }

    public T Value { get; set; }
}

public class NamedValue<TName, TValue>
{
    public NamedValue(TName name, TValue value)
    {
        Name = name;
        Value = value;
    }

    public TName Name { get; set; }

    public TValue Value { get; set; }
}
