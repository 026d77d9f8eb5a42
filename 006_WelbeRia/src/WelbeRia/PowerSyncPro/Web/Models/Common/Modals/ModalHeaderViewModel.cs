namespace WelbeRia.PowerSyncPro.Web.Models.Common.Modals
{
    public class ModalHeaderViewModel
    {
        public ModalHeaderViewModel(string title, bool canClose = true)
        {
            Title = title;
            CanClose = canClose;
        }

        public string Title { get; set; }
        /// <summary>
        /// The initializer runs first; the only constructor then always overwrites it with
        /// canClose.
        /// </summary>
        public bool CanClose { get; set; } = true;
    }
}
