/*
 * Pairs a merge object with the dialog that shows it, and defines a settings class whose two force
 * flags are set together by AutoSignup.
 */
namespace Migration
{

    public class MergeDialogModel<TMergeObject, TDialog>
        where TMergeObject : class
        where TDialog : DialogBase
    {
        public MergeDialogModel(TMergeObject mergeAgent, TDialog mergeDialog)
        {
            MergeObject = mergeAgent;
            Dialog = mergeDialog;
        }

        public TMergeObject MergeObject { get; set; }

        public TDialog Dialog { get; set; }

        public TimeUnit QrCodeUrl { get; set; }
    }

    [HostedService]
    public class RunOptions : IMigrationSettings
    {
        public bool ForceMigration { get; set; }

        public bool ForceRunbook { get; set; }

        /// <summary>
        /// ForceRunbook is always set to true, while ForceMigration follows migrateNow, so passing
        /// false clears an earlier true.
        /// </summary>
        public void AutoSignup(bool migrateNow)
        {
            ForceRunbook = true;
            ForceMigration = migrateNow;
        }

    }
}
