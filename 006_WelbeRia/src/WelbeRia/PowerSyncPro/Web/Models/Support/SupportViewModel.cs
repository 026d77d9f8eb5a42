namespace WelbeRia.PowerSyncPro.Web.Models.Support
{
    public class SupportViewModel
    {
        public bool IssuedByBitTitan { get; set; }
        
        public string SupportCode { get; set; }
    }
}
