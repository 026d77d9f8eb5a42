using WelbeRia.PowerSyncPro.Agents.Dtos.UserExperienceDtos.StringDtos;

namespace Migration
{
    using System;

    /// <summary>
    /// Tells the user that the runbook has completed (-runbook-completion-notification &lt;runbook id&gt;).
    /// </summary>
    public class MigrationCompleteForm : NoticeForm
    {
        public MigrationCompleteForm(MergeDialogModel<Runbook, MigrationCompleteBranding> model, string runbookId)
        {
            Text = model?.Dialog?.WindowTitle?.Get(CultureHolder.Culture) ?? model?.MergeObject?.Name ?? runbookId;
            messageText.Text = model?.Dialog?.MainMessage?.ToReplacedString(model.MergeObject, CultureHolder.Culture);
            okButton.Text = model?.Dialog?.OKButton?.Get(CultureHolder.Culture) ?? okButton.Text;
        }
    }
}
