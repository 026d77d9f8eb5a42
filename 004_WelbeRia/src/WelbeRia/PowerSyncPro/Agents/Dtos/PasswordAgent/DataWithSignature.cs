namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent
{
    /// <summary>
    /// Serialized bytes with an optional signature over them.
    /// </summary>
    public class DataWithSignature
    {
        /// <summary>
        /// The serialized data
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// The signature of Data Can be null so always check this before dereferencing
        /// </summary>
        public byte[] Signature { get; set; }
    }
}
