/*
 * Holds one piece of user-facing text as strings keyed by culture name, and resolves the string
 * for a culture by trying its full name, then its two-letter language code, and finally the shared
 * default entry.
 */
namespace DirectorySync
{
    public class LocalizedText
    {
        public string Title { get; set; }

        public XmlSerializableDictionary<string, string> Values { get; set; }

        [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
        public WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos.StringDtos.StringType StringType { get; set; }

        /// <summary>
        /// For the culture fr-CA, the lookup tries "fr-CA", then "fr", then "FR", and only then the
        /// default. A null culture means the current UI culture.
        /// </summary>
        public string? GetValue(System.Globalization.CultureInfo culture = null)
        {
            if(culture == null)
            {
                culture = System.Globalization.CultureInfo.CurrentUICulture;
            }
            if (this.Values.ContainsKey(culture.Name))
            {
                return this.Values[culture.Name];
            }
            if (this.Values.ContainsKey(culture.TwoLetterISOLanguageName))
            {
                return this.Values[culture.TwoLetterISOLanguageName];
            }

            if (this.Values.ContainsKey(culture.TwoLetterISOLanguageName.ToUpperInvariant()))
            {
                return this.Values[culture.TwoLetterISOLanguageName.ToUpperInvariant()];
            }

            return this.GetValue(LocalizedStringsBase.DefaultCultureName);
        }

        public string NormalizedTitle => this.GetType().Name.Replace(" ", "");

        public string? GetValue(string key)
        {
            if (!string.IsNullOrWhiteSpace(key))
            {
                if (this.Values.ContainsKey(key))
                {
                    return this.Values[key];
                }
            }

            // Any blank or missing key ends up here, so Values must hold the default-culture entry
            // or the dictionary indexer throws KeyNotFoundException.
            return this.Values[LocalizedStringsBase.DefaultCultureName];
        }
    }
}
