/*
 * Holds a legal notice's caption and its text, each as a localized string.
 */
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos.StringDtos;

namespace WelbeRia.PowerSyncPro.Agents.Dtos.UserExperienceDtos.DialogDtos;

public class LegalNoticeValuesDto
{
    public LocalizedStringDto LegalNoticeCaption { get; set; }
    public LocalizedStringDto LegalNoticeText { get; set; }
}
