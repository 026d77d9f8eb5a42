namespace WelbeRia.PowerSyncPro;

/// <summary>Marks a class that the host registers in DI with a transient lifetime.</summary>
public interface ITransient
{
}

/// <summary>Marks a class that the host registers in DI as a singleton.</summary>
public interface ISingleton
{
}
