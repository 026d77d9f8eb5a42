/*
 * Groups fixed strings by area in nested classes: OneNote folder and file identifiers, a
 * Sharepoint error text, and the EntraId default authority.
 */
namespace WelbeRia.PowerSyncPro
{
    public static class Constants
    {
        public static class OneNote
        {
            public const string NotebookSpecialFolderId = "OneNoteNotebook";
            public const string PackageType = "oneNote";
            public const string SectionFileExtension = ".one";
            public const string TabeOfContentFileExtension = ".onetoc2";
            public const string FolderPropertyToChange = "HTML_x0020_File_x0020_Type";
            public const string FolderPropertyValue = "OneNote.Notebook";
        }
        public static class Sharepoint
        {
            /// <summary>
            /// Holds only the opening words of a message, so matching it needs a prefix or
            /// substring test rather than an equality check.
            /// </summary>
            public const string FileFolderExists = "A file or folder with the name";
        }

        public static class EntraId
        {
            /// <summary>
            /// This is the only account type that can be used for ROPC (Resource owner password credentials) flow
            /// https://learn.microsoft.com/en-us/azure/active-directory-b2c/add-ropc-policy?tabs=app-reg-ga&pivots=b2c-custom-policy#restrictions
            /// </summary>
            public const string DefaultAuthorityUrl = "https://login.microsoftonline.com/common";
        }
    }

}
