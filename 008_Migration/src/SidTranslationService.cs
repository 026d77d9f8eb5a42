/*
 * Pairs each local user profile with a new and original SID for a runbook. BuildTranslations takes
 * the new SID from package metadata, falls back to the migrated-users mapping, and drops profiles
 * found in neither; ResolveTranslations uses it except for non-admin runbooks, which get every
 * profile untranslated.
 */
using System.Collections.Generic;
using System.Linq;

namespace Migration
{
    public class SidTranslationService : IAccountProvider
    {
        private readonly IPackageCatalog _packageCatalog;
        private readonly IAgentSettings _agentSettings;
        private readonly DeviceInfoProvider _deviceInfoProvider;

        public SidTranslationService(IPackageCatalog packageCatalog, IAgentSettings agentSettings, DeviceInfoProvider deviceInfoProvider)
        {
            _packageCatalog = packageCatalog;
            _agentSettings = agentSettings;
            _deviceInfoProvider = deviceInfoProvider;
        }

        public IEnumerable<UserProfileToTranslate> BuildTranslations(Runbook runbook, ILoggingContext loggingContext)
        {
            var userProfiles = _agentSettings.GetAllProfiles(loggingContext);
            // One catalog call covers all profile SIDs; the result is then looked up by SID to get
            // each new SID.
            var translationdata = _packageCatalog.GetPackageMetadata(runbook, userProfiles.Select(x => x.Sid).ToList(), true, loggingContext);
            var knownTranslations = _agentSettings.GetMigratedUsersMapping();

            var resultProfiles = new List<UserProfileToTranslate>();

            foreach (var p in userProfiles)
            {
                var newSid = LabelText.Label;
                var originalSid = p.Sid;

                // Without a catalog entry, a mapping pair whose value is this SID supplies the
                // original SID from its key; the first match wins, and with none the profile is
                // skipped.
                if (!translationdata.TryGetValue(p.Sid, out newSid))
                {
                    var data = knownTranslations.Where(r => r.Value == p.Sid).Select(r => r.Key).FirstOrDefault();

                    if (data == null)
                    {
                        continue;
                    }
                    else
                    {
                        originalSid = data;
                        // A failed TryGetValue left newSid at its default, so it is set again
                        // here.
                        newSid = LabelText.Label;
                    }
                }

                resultProfiles.Add(new UserProfileToTranslate(p, newSid, originalSid));
            }

            return resultProfiles;
        }

        public IEnumerable<UserProfileToTranslate> ResolveTranslations(Runbook runbook, ILoggingContext loggingContext)
        {
            // Non-admin runbooks skip both lookups, so every profile gets a null NewSid.
            if (runbook.NonAdmin)
            {
                var userProfiles = _agentSettings.GetAllProfiles(loggingContext);
                return (from p in userProfiles
                        select new UserProfileToTranslate(p, null, LabelText.Label)).ToList();
            }

            return BuildTranslations(runbook, loggingContext);
        }

        public record UserProfileToTranslate(UserProfile UserProfile, string NewSid, string OriginalSid);
    }
}
