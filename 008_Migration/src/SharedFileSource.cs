/*
 * Holds the notification text read from a JSON file; LoadFromFile never throws, returning an empty
 * instance with null text for a null path or any read or parse error.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Migration
{
    public class SharedFileSource
    {
        private string notificationText;

        public SharedFileSource()
        {
        }

        public string NotificationText
        {
            get
            {
                return notificationText;
            }
            set
            {
                notificationText = value;
            }
        }

        public static SharedFileSource LoadFromFile(string path)
        {
            if (path == null)
            {
                return new SharedFileSource();
            }
            try
            {
                string json = System.IO.File.ReadAllText(path);
                // A file containing only JSON null makes Deserialize return null, so callers can
                // still receive null here.
                return JsonSerializer.Deserialize<SharedFileSource>(json, JsonOptionsHolder.JsonOptions);
            }
            catch (Exception)
            {
                return new SharedFileSource();
            }
        }
    }
}
