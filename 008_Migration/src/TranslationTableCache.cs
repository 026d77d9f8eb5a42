using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Migration
{
    [HostedService]
    public class TranslationTableCache : IPackageCatalog
    {
        private readonly ApiClient _client;
        private readonly FileStore _fileStore;
        private readonly DeviceInfoProvider _deviceInfo;

        public TranslationTableCache(ApiClient client, FileStore fileStore, DeviceInfoProvider deviceInfo)
        {
            _client = client;
            _fileStore = fileStore;
            _deviceInfo = deviceInfo;
        }
        /// <summary>
        /// Main method to get the translation user and group mapping
        /// 1) Read the translation table stored for the runbook (TranslationTable.json)
        /// 2) Read the set of usernames that were already attempted for translation (TranslationTableAttempted.json)
        /// 3) Post the usernames that were not attempted before to the translationTable endpoint
        /// 4) Merge the returned translations into the table, store both files and return the dictionary
        /// </summary>
        /// <param name="runbook">Runbook the translations are stored for</param>
        /// <param name="usernames">Usernames or SIDs to translate</param>
        /// <param name="isOnPremise">Whether untranslated entries are kept</param>
        /// <returns>Translation dictionary</returns>
        public Dictionary<string, string> GetPackageMetadata(Runbook runbook, List<string> usernames, bool isOnPremise, ILoggingContext log)
        {
            string translationFilePath = $"{runbook.Id}\\TranslationTable.json";
            string attemptsFilePath = $"{runbook.Id}\\TranslationTableAttempted.json";
            Dictionary<string, string> ExistingTranslationDict = TryGetExistingTranslation(translationFilePath);
            HashSet<string> AlreadyAttemptedDict = GetAttemptedTranslations(attemptsFilePath);

            // Filter out previously attempted translations
            List <string> samNamesToTranslate = usernames.Where(u => AlreadyAttemptedDict.Add(u)).ToList();

            if (samNamesToTranslate.Count == 0)
            {
                return FilterNonTechnicians(ExistingTranslationDict, isOnPremise);
            }

            var UsernameSIDTranslationRequest = new TranslationRequest
            {
                Sids = samNamesToTranslate,
                RunbookId = runbook.Id
            };
            // Use stored translations to update the result
            var usernameTranslationResult = _client.SendMessage<TranslationResponse, TranslationRequest>("/translationTable", UsernameSIDTranslationRequest);
            Dictionary<string, string> translations = usernameTranslationResult == null ? new Dictionary<string, string>() : usernameTranslationResult.SidsDictionary;

            foreach (var kvp in translations)
            {
                ExistingTranslationDict[kvp.Key] = kvp.Value;      // Ensure updated/overwritten translations
                bool testResult = AlreadyAttemptedDict.Add(kvp.Value);
            }
            _fileStore.WriteAllText(translationFilePath, System.Text.Json.JsonSerializer.Serialize(ExistingTranslationDict, JsonOptionsHolder.JsonOptions));
            _fileStore.WriteAllText(attemptsFilePath, System.Text.Json.JsonSerializer.Serialize(AlreadyAttemptedDict, JsonOptionsHolder.JsonOptions));
            return FilterNonTechnicians(ExistingTranslationDict, isOnPremise);
        }
        // Translations for users that still need to be resolved for the migration
        public Dictionary<string, AccountTranslation> GetPackageDetails(Guid runbookId, List<string> incompleteSamAccountNames)
        {
            if (incompleteSamAccountNames == null || incompleteSamAccountNames.Count == 0)
            {
                return null;
            }
            var request = new MigrationRequest
            {
                RunbookId = runbookId,
                UserNames = incompleteSamAccountNames
            };
            var result = _client.SendMessage<MigrationResponse, MigrationRequest>("/translateUsersForMigration", request);
            return result.SourceToTargetMap;
        }
        private Dictionary<string,string> TryGetExistingTranslation(string translationFilePath)
        {
            if (_fileStore.DoesFileExist(translationFilePath))
            {
                var existingFileString = _fileStore.ReadAllText(translationFilePath);
                return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(existingFileString, JsonOptionsHolder.JsonOptions);
            }
            // don't have the file yet, so return an empty dictionary so we can add to it and store it
            else return new Dictionary<string, string>();
        }
        /// <summary>
        /// This file contains the hashset of all the users that have been attempted to be translated
        /// </summary>
        /// <param name="attemptsFilePath"></param>
        /// <returns></returns>
        private HashSet<string> GetAttemptedTranslations(string attemptsFilePath)
        {
            if (_fileStore.DoesFileExist(attemptsFilePath))
            {
                var existingFileString = _fileStore.ReadAllText(attemptsFilePath);
                return System.Text.Json.JsonSerializer.Deserialize<HashSet<string>>(existingFileString, JsonOptionsHolder.JsonOptions);
            }
            // don't have the file yet, so return an empty HashSet so we can add to it and store it
            else return new HashSet<string>();
        }

        private Dictionary<String, String> FilterNonTechnicians(Dictionary<string, string> translationDictionary, bool isOnPremise)
        {
            // Only need this filtering if in the cloud - for on-premise, we don't want this
            if (isOnPremise)
            {
                return translationDictionary;
            }
            return translationDictionary.Where(kvp => kvp.Key != kvp.Value).ToDictionary();
        }
    }
}
