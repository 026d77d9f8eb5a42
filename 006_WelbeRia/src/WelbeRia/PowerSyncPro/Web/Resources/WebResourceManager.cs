namespace WelbeRia.PowerSyncPro.Web.Resources;

/// <summary>The layouts' script and style registry, scoped to one request.</summary>
public interface IWebResourceManager
{
}

public class WebResourceManager : IWebResourceManager
{
}
