/*
 * Mutable holder for four string values naming an object, a drive, a display name and a site. Each
 * property stores and returns its value as given, with no checks, so any of them can be null or
 * empty.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace DirectorySync
{
    public class DriveLocation
    {
        /// <summary>
        /// All four fields stay null until their setters run.
        /// </summary>
        private string _objectId;
        private string _driveId;
        private string _displayName;
        private string _siteId;

        public string ObjectId
        {
            get
            {
                return _objectId;
            }

            set
            {
                _objectId = value;
            }
        }

        public string DriveId
        {
            get
            {
                return _driveId;
            }

            set
            {
                _driveId = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }

            set
            {
                _displayName = value;
            }
        }

        public string SiteId
        {
            get
            {
                return _siteId;
            }

            set
            {
                _siteId = value;
            }
        }
    }
}
