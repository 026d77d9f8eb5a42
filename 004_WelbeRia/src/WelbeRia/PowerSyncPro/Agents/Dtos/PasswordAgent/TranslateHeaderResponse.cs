/*
 * Returns translated headers, a flag saying whether to keep the header, and a
 * TranslateHeaderResult.
 */
namespace WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent
{
    public class TranslateHeaderResponse
    {
        public List<TranslatedPasswordHeader> TranslatedHeaders { get; set; }
        public bool ShouldKeepHeader { get; set; }
        public TranslateHeaderResult Result { get; set; }
    }
}
