namespace DirectorySync
{
    /// <summary>
    /// Represents the settings that identify an Azure Event Hub.
    /// </summary>
    public class EventHubReference
    {
        /// <summary>
        /// Gets or sets the namespace for the Azure Event Hub.
        /// </summary>
        public string Namespace { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the name of the Azure Event Hub.
        /// </summary>
        public string Name { get; set; } = string.Empty;
    }
}
