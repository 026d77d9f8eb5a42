using System.DirectoryServices.Protocols;
using System.Xml.Linq;

namespace Serialization;

internal static class Lookups
{
    /// <summary>
    /// The local update sequence number of the attribute's last change, or the reason there is none.
    /// </summary>
    internal record LookupResult(string? ErrorMessage, long? CurrentUsn);
}

/// <summary>
/// Reads an attribute's replication metadata (msDS-ReplAttributeMetaData) of an object, found by its GUID, from the
/// domain controller the agent runs on (this machine), and gives its local USN (usnLocalChange).
/// </summary>
internal class DirectoryEntityLocator : IEntityLocator
{
    private const string MetaDataAttribute = "msDS-ReplAttributeMetaData";
    private readonly string _server;

    public DirectoryEntityLocator() : this(Environment.MachineName)
    {
    }

    public DirectoryEntityLocator(string server)
    {
        _server = server;
    }

    public Lookups.LookupResult FindEntity(Guid id, string name)
    {
        try
        {
            using var connection = new LdapConnection(_server);
            connection.SessionOptions.ProtocolVersion = 3;
            var response = (SearchResponse)connection.SendRequest(
                new SearchRequest($"<GUID={id}>", "(objectClass=*)", SearchScope.Base, MetaDataAttribute));
            if (response.Entries.Count == 0 || response.Entries[0].Attributes[MetaDataAttribute] is not { } metaData)
            {
                return new Lookups.LookupResult($"No replication metadata found for object {id}", null);
            }

            foreach (string value in metaData.GetValues(typeof(string)))
            {
                var entry = XElement.Parse(value.TrimEnd('\0'));
                if (string.Equals((string?)entry.Element("pszAttributeName"), name, StringComparison.OrdinalIgnoreCase))
                {
                    return new Lookups.LookupResult(null, (long?)entry.Element("usnLocalChange"));
                }
            }

            return new Lookups.LookupResult($"Object {id} has no {name} change recorded", null);
        }
        catch (Exception ex)
        {
            return new Lookups.LookupResult($"Could not read {name} metadata of object {id}: {ex.Message}", null);
        }
    }
}
