using WelbeRia.PowerSyncPro.Agents.Dtos.UserExperienceDtos.StringDtos;

namespace Migration
{

    /// <summary>
    /// Tells the user that the device will ask for the new account at the next sign-in, before the domain
    /// join (-cache-creds &lt;runbook id&gt; /file:&lt;settings&gt;): the user and domain come from the settings file.
    /// </summary>
    public class CacheCredsNotice : NoticeForm
    {
        public CacheCredsNotice(MergeDialogModel<Runbook, CacheCredsBranding> model, DomainJoinSettings settings)
        {
            Text = model?.Dialog?.WindowTitle?.Get(CultureHolder.Culture) ?? model?.Dialog?.LoginText?.Get(CultureHolder.Culture);
            messageText.Text = model?.Dialog?.MainMessage?.ToReplacedString(model.MergeObject, CultureHolder.Culture)
                ?? $"{settings?.TargetNetBiosName}\\{settings?.InitialUsername}";
            okButton.Text = model?.Dialog?.SaveButton?.Get(CultureHolder.Culture) ?? okButton.Text;
        }
    }
}
