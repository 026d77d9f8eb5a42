using System;
using System.Collections.Generic;
using System.Linq;


namespace Migration
{
    /// <summary>
    /// This class maintains a local cache of sid and username translations.
    /// </summary>
    internal class SidResolver : IDocumentRepository
    {
        private readonly IPackageCatalog _translationService;
        private readonly IAgentSettings _agentSettings;
        private readonly DeviceInfoProvider _deviceInfo;
        private readonly object _translationLock = new object();
        private readonly object _stateLock = new object();
        private readonly HashSet<string> queriedSIDList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> requestedSIDList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> TranslationDictionary = new Dictionary<string, string>();
        private readonly Dictionary<Guid, UserTranslationState> testStore = new Dictionary<Guid, UserTranslationState>(); // Holds the username translation state per runbook

        public SidResolver(IPackageCatalog translationService, IAgentSettings agentSettings, DeviceInfoProvider deviceInfo)
        {
            _translationService = translationService;
            _agentSettings = agentSettings;
            _deviceInfo = deviceInfo;
        }
        /// <summary>
        /// Get the Initial batch of translations. 
        /// This method collects the account names of the user profiles and the well-known domain SIDs and loads their translations
        /// </summary>
        /// <param name="runbook">Runbook the translations are stored for</param>
        /// <param name="log"></param>
        public void Store(Runbook runbook, ILoggingContext log)
        {
            List<UserProfile> profiles = _agentSettings.GetAllProfiles(log);
            List<string> usernames = profiles.Select(x => x.AccountName).ToList();
            if (_deviceInfo.DomainSid != null)
            {
                usernames.Add(_deviceInfo.DomainSid + "-500");
                usernames.Add(_deviceInfo.DomainSid + "-501");
                usernames.Add(_deviceInfo.DomainSid + "-512");
                usernames.Add(_deviceInfo.DomainSid + "-513");
            }
            foreach (string username in usernames)
            {
                requestedSIDList.Add(username);
            }
            log.ReportInfo("Getting the SID Translations");
            if (_translationService == null)
            {
                log.ReportError("Translation Service is not initialized");
            }

            if (runbook == null)
            {
                log.ReportError("Runbook is not provided");
            }
            var DictOfSAMNameToSIDs = _translationService.GetPackageMetadata(runbook, usernames, false, log);
            
            foreach (var kvp in DictOfSAMNameToSIDs)
            {
                TranslationDictionary[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// Returns the known translation for a username, or queues the username for the next remote translation
        /// </summary>
        public AccountTranslation Lookup(Guid runbookId, string username)
        {
            lock (_stateLock)
            {
                UserTranslationState translationState;
                if (!testStore.TryGetValue(runbookId, out translationState))
                {
                    testStore.Add(runbookId, translationState = new UserTranslationState());
                }
                AccountTranslation translation;
                if (translationState.resolvedUsernames.TryGetValue(username, out translation))
                {
                    return translation;
                }
                if (translationState.requestedUsernames.Add(username))
                {
                    translationState.pendingUsernames.Add(username);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the known translation for a SID or username, or queues it for the next remote translation
        /// </summary>
        public string Resolve(string sid)
        {
            if (sid == null || !SidStringValidator.IsDomainSid(sid) && !SidStringValidator.IsLocalSid(sid))
            {
                return null;
            }
            lock (_translationLock)
            {
                string translation;
                if (TranslationDictionary.TryGetValue(sid, out translation))
                {
                    if (translation == sid)
                    {
                        return LabelText.Label;
                    }
                    return translation;
                }
                if (requestedSIDList.Add(sid))
                {
                    queriedSIDList.Add(sid);
                }
                return LabelText.Label;
            }
        }

        /// <summary>
        /// This method performs the unknown username translations loading for the remote scenario
        /// It should mimic the Store method
        /// </summary>
        /// <param name="runbook">Runbook the translations are stored for</param>
        /// <param name="log"></param>
        public bool Remove(Runbook runbook, ILoggingContext log)
        {
            UserTranslationState translationState;
            if (!testStore.TryGetValue(runbook.Id, out translationState))
            {
                testStore.Add(runbook.Id, translationState = new UserTranslationState());
            }

            if (translationState.pendingUsernames.Count == 0)
            {
                return false; // no remote translations to perform.
            }
            log.ReportInfo("Getting the remaining username translations");
            var UsernameSIDTranslationResult = _translationService.GetPackageDetails(runbook.Id, translationState.pendingUsernames.ToList());
            if (UsernameSIDTranslationResult == null)
            {
                return false;
            }
            // Update the Translation Table so that it has the usernames
            foreach (var kvp in UsernameSIDTranslationResult.Keys)
            {
                translationState.resolvedUsernames.Add(kvp, UsernameSIDTranslationResult[kvp]);
            }
            
            // Get back a bool to determine if we actually got any relevant translations
            var translatedKeysAvailableBool = translationState.pendingUsernames.Any(translationState.resolvedUsernames.ContainsKey);

            translationState.pendingUsernames.Clear();
            return translatedKeysAvailableBool;
        }


        /// <summary>
        /// This method performs the SID loading for the remote scenario
        /// It should mimic the Store method
        /// Then we'll add them to the translation dictionary
        /// </summary>
        /// <param name="runbook">Runbook the translations are stored for</param>
        /// <param name="log"></param>
        public bool Contains(Runbook runbook, ILoggingContext log)
        {

            if (queriedSIDList.Count == 0)
            {
                return false; // no remote translations to perform.
            }
            log.ReportInfo("Getting the remaining SID translations");
            // Make Call
            var SIDUsernameTranslationResult = _translationService.GetPackageMetadata(runbook, queriedSIDList.ToList(), false, log);
            foreach (var kvp in SIDUsernameTranslationResult)
            {
                TranslationDictionary[kvp.Key] = kvp.Value;
            }
            // Get back a bool to determine if we actually got any relevant translations
            var translatedKeysAvailableBool = queriedSIDList.Any(sid => TranslationDictionary.ContainsKey(sid));

            queriedSIDList.Clear();

            return translatedKeysAvailableBool;
        }

        private class UserTranslationState
        {
            public readonly HashSet<string> pendingUsernames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public readonly HashSet<string> requestedUsernames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, AccountTranslation> resolvedUsernames = new Dictionary<string, AccountTranslation>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
