using Microsoft.Extensions.Logging;

namespace WelbeRia.PowerSyncPro.Logging;

public interface IGenericLogger : ILogger
{
}

public interface IGenericLogger<out T> : ILogger<T>
{
}
