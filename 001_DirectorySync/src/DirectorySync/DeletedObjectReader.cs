/*
 * Collects deleted directory objects whose update sequence number is at or above a given value,
 * using a paged LDAP subtree search. Each query opens and binds its own connection from the
 * gateway, reads every page into a list and disposes the connection before returning, so callers
 * get a fully built result rather than a lazy sequence. Each entry becomes a DeletedObject with
 * six attributes. Missing strings become empty strings, and the object class is narrowed to one of
 * four kinds.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
namespace DirectorySync
{
    public class DeletedObjectReader : IDeletedObjectQuery, IDirectoryReader, IChangeQuery, IDisposable
    {
        private readonly IDirectoryGateway gateway;
        public DeletedObjectReader(IDirectoryGateway gateway)
        {
            this.gateway = gateway;
        }
        private static readonly string[] objectClasses = new string[]
        {
            "user",
            "contact",
            "group",
            "computer"
        };
        public IEnumerable<DeletedObject> QueryChanges(long usnChanged, DirectoryContext context, string domainDn)
        {
            using (LdapConnection connection = gateway.CreateLdapConnection(context))
            {
                connection.Bind();
                // The extended WKGUID DN syntax points the search at a well-known container under
                // the given domain by its GUID rather than by its name.
                var searchBase = $"<WKGUID={"18e2ea80684f11d2b9aa00c04f79f805"},{domainDn}>";
                // The comparison is inclusive: with usnChanged 5000, an object last changed at USN
                // 5000 is returned again.
                var filter = $"(&(isDeleted=TRUE)(uSNChanged>={usnChanged}))";
                var request = new SearchRequest(
                    searchBase,
                    filter,
                    SearchScope.Subtree,
                    new[]
                    {
                        "objectGUID",
                        "name",
                        "isRecycled",
                        "userPrincipalName",
                        "lastKnownParent",
                        "objectClass"
                    }
                );
                // Without this control the server hides tombstoned objects, so the isDeleted
                // filter would match nothing.
                request.Controls.Add(new ShowDeletedControl());
                request.Controls.Add(new LdapServerControl());
                // Pages hold up to 1000 entries, and this one control object is reused so its
                // cookie can be updated between requests.
                var pageRequest = new PageResultRequestControl(1000);
                request.Controls.Add(pageRequest);
                List<DeletedObject> results = new List<DeletedObject>();
                while (true)
                {
                    var response = (SearchResponse)connection.SendRequest(request);
                    if (response is null)
                    {
                        break;
                    }
                    var pageResponse = response.Controls.FirstOrDefault
                    (
                        control => control is PageResultResponseControl
                    ) as PageResultResponseControl;
                    foreach (SearchResultEntry entry in response.Entries)
                    {
                        byte[] objectGuid = (byte[])entry.Attributes["objectGuid"][0];
                        string name = entry.Attributes["name"][0]?.ToString() ?? string.Empty;
                        // True when any value is a boolean true or the first value reads "TRUE" in
                        // any letter case; an absent or empty attribute gives false.
                        bool isRecycled = entry.Attributes.Contains("isRecycled") && entry.Attributes["isRecycled"].Count > 0 && (entry.Attributes["isRecycled"].Contains(true) || entry.Attributes["isRecycled"][0].ToString().Equals("TRUE", StringComparison.OrdinalIgnoreCase));
                        string userPrincipalName = entry.Attributes["userPrincipalName"]?[0]?.ToString() ?? string.Empty;
                        string lastKnownParent = entry.Attributes["lastKnownParent"]?[0]?.ToString() ?? string.Empty;
                        string objectClass = GetObjectClass(entry);
                        DeletedObject deletedObject = new DeletedObject();
                        SchemaAttributeCache.SetName(deletedObject, name);
                        deletedObject.AddAttribute("objectGuid", objectGuid);
                        deletedObject.AddAttribute("name", name);
                        deletedObject.AddAttribute("isRecycled", isRecycled);
                        deletedObject.AddAttribute("userPrincipalName", userPrincipalName);
                        deletedObject.AddAttribute("lastKnownParent", DnParser.Parse(lastKnownParent));
                        deletedObject.AddAttribute("objectClass", objectClass);
                        results.Add(deletedObject);
                    }
                    // An empty cookie marks the last page; otherwise copying it back makes the
                    // next SendRequest resume after this page.
                    if (pageResponse.Cookie.Length == 0)
                    {
                        break;
                    }
                    pageRequest.Cookie = pageResponse.Cookie;
                }
                return results;
            }
        }
        /// <summary>
        /// Returns the first objectClass value, in the order the server sends them, that is one of
        /// the four listed kinds; for values top, person, organizationalPerson, user, computer it
        /// returns "user", and with no match it returns an empty string.
        /// </summary>
        private string GetObjectClass(SearchResultEntry entry)
        {
            for (int i = 0; i < entry.Attributes["objectClass"].Count; i++)
            {
                string objectClass = entry.Attributes["objectClass"][i].ToString();
                if (objectClasses.Contains(objectClass))
                {
                    return objectClass;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Holds no connection itself, since each query disposes its own.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
