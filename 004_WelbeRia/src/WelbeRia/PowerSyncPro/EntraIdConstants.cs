namespace WelbeRia.PowerSyncPro
{
    public static class EntraIdConstants
    {
        ///<summary>
        /// Usually configured in the appsettings.json file, but that's for environment specific requirements,
        /// like single tenant like entra-id.
        /// </summary>
        public const string DefaultAuthorityUrl = "https://login.microsoftonline.com/common";
    }
}
