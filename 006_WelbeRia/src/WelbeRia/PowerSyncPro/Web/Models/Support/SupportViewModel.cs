/*
 * Carries the support page data; Licence and HasValidLicence have private setters, so callers can
 * assign them only through SetLicence and SetHasValidLicence.
 */
using WelbeRia.PowerSyncPro.Licensing;
namespace WelbeRia.PowerSyncPro.Web.Models.Support
{
    public class SupportViewModel
    {
        public bool IssuedByBitTitan { get; set; }
        
        public string SupportCode { get; set; }
        public LicenceSupportDetailsDto Licence { get; private set; }

        public bool HasValidLicence { get; private set; }

        public void SetLicence(LicenceSupportDetailsDto licence)
        {
            Licence = licence;
        }

        /// <summary>
        /// Stored independently of Licence; setting one does not update the other.
        /// </summary>
        public void SetHasValidLicence(bool hasValidLicence)
        {
            HasValidLicence = hasValidLicence;
        }
    }
}
