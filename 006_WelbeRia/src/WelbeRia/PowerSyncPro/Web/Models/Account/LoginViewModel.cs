/*
 * Holds the sign-in form fields; both credential fields are required by data annotations, and the
 * password is excluded from ABP auditing.
 */
using Abp.Auditing;
using System.ComponentModel.DataAnnotations;

namespace WelbeRia.PowerSyncPro.Web.Models.Account
{
    public class LoginViewModel
    {
        public LoginViewModel()
        {
        }

        [Required]
        public string UsernameOrEmailAddress { get; set; }

        [DisableAuditing]
        [Required]
        public string Password { get; set; }

        public bool RememberMe { get; set; }
    }
}
