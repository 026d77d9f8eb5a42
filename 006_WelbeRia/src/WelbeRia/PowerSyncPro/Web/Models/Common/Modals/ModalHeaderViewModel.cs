/*
 * Holds the title and display flags for a modal header.
 */
namespace WelbeRia.PowerSyncPro.Web.Models.Common.Modals
{
    public class ModalHeaderViewModel
    {
        public ModalHeaderViewModel(string title, bool canClose = true, bool centerTitle = false)
        {
            Title = title;
            CanClose = canClose;
            CenterTitle = centerTitle;
        }

        public string Title { get; set; }
        /// <summary>
        /// The true initializer is always overwritten by the constructor, so after construction
        /// this holds the canClose argument, which itself defaults to true.
        /// </summary>
        public bool CanClose { get; set; } = true;
        public bool CenterTitle { get; set; }
    }
}
