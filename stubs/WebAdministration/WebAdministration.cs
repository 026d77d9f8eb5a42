// Stand-in for Microsoft.Web.Administration (IIS configuration API; not served). Only the members the
// Migration Agent (008 IisMigrator) calls. It reads and writes IIS's XML configuration files directly:
// %windir%\System32\inetsrv\config\applicationHost.config (pools, sites, applications, virtual
// directories) and each site's root web.config. Where IIS is not installed there is no such file, so
// there are no pools or sites and the configurations are empty.
using System.Collections;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ProcessModelIdentityType
    {
        LocalSystem = 0,
        LocalService = 1,
        NetworkService = 2,
        SpecificUser = 3,
        ApplicationPoolIdentity = 4
    }

    public sealed class ServerManager : IDisposable
    {
        private readonly Configuration _applicationHost;
        private readonly List<Configuration> _opened = new();

        public ServerManager()
        {
            var windows = Environment.GetEnvironmentVariable("windir") ?? Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            _applicationHost = Open(Path.Combine(windows, "System32", "inetsrv", "config", "applicationHost.config"));
        }

        private XElement HostSection(string name) => _applicationHost.Document?.Root?.Element("system.applicationHost")?.Element(name);

        public IEnumerable<ApplicationPool> ApplicationPools =>
            HostSection("applicationPools")?.Elements("add").Select(e => new ApplicationPool(e, HostSection("applicationPools")?.Element("applicationPoolDefaults"))) ?? [];

        public IEnumerable<Site> Sites =>
            HostSection("sites")?.Elements("site").Select(e => new Site(e, this)) ?? [];

        public Configuration GetApplicationHostConfiguration() => _applicationHost;

        // The root web.config of the named site (none for a site that is not there).
        public Configuration GetWebConfiguration(string siteName)
            => Sites.FirstOrDefault(s => string.Equals(s.Name, siteName, StringComparison.OrdinalIgnoreCase))?.GetWebConfiguration() ?? new Configuration(null, null);

        internal Configuration Open(string path)
        {
            var configuration = new Configuration(path, File.Exists(path) ? XDocument.Load(path, LoadOptions.PreserveWhitespace) : null);
            _opened.Add(configuration);
            return configuration;
        }

        public void CommitChanges()
        {
            foreach (var configuration in _opened)
            {
                configuration.Save();
            }
        }

        public void Dispose()
        {
        }
    }

    public sealed class ApplicationPool(XElement element, XElement defaults)
    {
        public string Name => (string)element.Attribute("name");
        public ApplicationPoolProcessModel ProcessModel { get; } = new(element, defaults);
    }

    public sealed class ApplicationPoolProcessModel(XElement pool, XElement defaults)
    {
        private XElement Own => pool.Element("processModel");

        private string Read(string name) => (string)Own?.Attribute(name) ?? (string)defaults?.Element("processModel")?.Attribute(name);

        public ProcessModelIdentityType IdentityType =>
            Enum.TryParse<ProcessModelIdentityType>(Read("identityType"), true, out var type) ? type : ProcessModelIdentityType.ApplicationPoolIdentity;

        public string UserName
        {
            get => Read("userName");
            set
            {
                if (Own == null) pool.Add(new XElement("processModel"));
                Own.SetAttributeValue("userName", value);
            }
        }
    }

    public sealed class Site(XElement element, ServerManager manager)
    {
        public string Name => (string)element.Attribute("name");

        public IEnumerable<Application> Applications =>
            element.Elements("application").Select(a => new Application(a, element.Parent?.Element("applicationDefaults")));

        public Configuration GetWebConfiguration()
        {
            var root = element.Elements("application").FirstOrDefault(a => (string)a.Attribute("path") == "/")
                ?.Elements("virtualDirectory").FirstOrDefault(v => (string)v.Attribute("path") == "/");
            var physicalPath = (string)root?.Attribute("physicalPath");
            return physicalPath == null
                ? new Configuration(null, null)
                : manager.Open(Path.Combine(Environment.ExpandEnvironmentVariables(physicalPath), "web.config"));
        }
    }

    public sealed class Application(XElement element, XElement defaults)
    {
        public string ApplicationPoolName => (string)element.Attribute("applicationPool") ?? (string)defaults?.Attribute("applicationPool");

        public IEnumerable<VirtualDirectory> VirtualDirectories => element.Elements("virtualDirectory").Select(v => new VirtualDirectory(v));
    }

    public sealed class VirtualDirectory(XElement element)
    {
        public string Path => (string)element.Attribute("path");

        public string UserName
        {
            get => (string)element.Attribute("userName");
            set => element.SetAttributeValue("userName", value);
        }
    }

    public sealed class Configuration(string path, XDocument document)
    {
        internal XDocument Document { get; } = document;
        private bool _changed;

        internal void MarkChanged() => _changed = true;

        // A section by its path below <configuration>, e.g. "system.web/authorization".
        public ConfigurationSection GetSection(string sectionPath)
        {
            var element = Document?.Root;
            foreach (var name in sectionPath.Split('/'))
            {
                element = element?.Element(name);
            }

            return new ConfigurationSection(element, this);
        }

        internal void Save()
        {
            if (_changed && path != null)
            {
                Document.Save(path);
                _changed = false;
            }
        }
    }

    public sealed class ConfigurationSection(XElement element, Configuration configuration)
    {
        public ConfigurationElementCollection GetCollection() => new(element, configuration);
    }

    public sealed class ConfigurationElementCollection(XElement element, Configuration configuration) : IEnumerable<ConfigurationElement>
    {
        public IEnumerator<ConfigurationElement> GetEnumerator() =>
            (element?.Elements() ?? []).Select(e => new ConfigurationElement(e, configuration)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ConfigurationElement
    {
        private readonly XElement _element;
        private readonly Configuration _configuration;

        internal ConfigurationElement(XElement element, Configuration configuration)
        {
            _element = element;
            _configuration = configuration;
        }

        // Read from the file it lies in (inherited entries are not merged in by this stand-in).
        public bool IsLocallyStored => true;

        public IEnumerable<ConfigurationAttribute> Attributes => _element.Attributes().Select(a => new ConfigurationAttribute(a, _configuration));
    }

    public sealed class ConfigurationAttribute(XAttribute attribute, Configuration configuration)
    {
        public string Name => attribute.Name.LocalName;

        public object Value
        {
            get => attribute.Value;
            set
            {
                attribute.Value = Convert.ToString(value);
                configuration.MarkChanged();
            }
        }
    }
}
