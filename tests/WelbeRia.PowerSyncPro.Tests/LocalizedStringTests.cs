using System.Globalization;
using WelbeRia.PowerSyncPro.Agents.Dtos;
using WelbeRia.PowerSyncPro.Agents.Dtos.UserExperienceDtos.StringDtos;
using WelbeRia.PowerSyncPro.MigrationAgent.Dtos.UserExperienceDtos.StringDtos;

namespace WelbeRia.PowerSyncPro.Tests;

public class LocalizedStringTests
{
    [Fact]
    public void Markdown_WithTokensAndLinks_BecomesHtml_InTheAskedLanguage()
    {
        var text = new LocalizedStringDto
        {
            Title = "Migration Starting",
            Values = new SerializableDictionary<string, string>
            {
                ["Default"] = "Moving to **{TargetDomain}** for {Name}, see ((help)(https://help.example/move))",
                ["fr"] = "Migration vers **{TargetDomain}**",
            }
        };
        var runbook = new AgentRunbookDto { Name = "Wave 1", TargetDomain = "new.example" };

        var html = text.ToHtmlFromReplacedMarkdownString(runbook, CultureInfo.InvariantCulture);
        Assert.Contains("<strong>new.example</strong>", html);
        Assert.Contains("for Wave 1", html);
        Assert.Contains("<a href=\"https://help.example/move\">help</a>", html);

        Assert.Contains("Migration vers <strong>new.example</strong>", text.ToHtmlFromReplacedMarkdownString(runbook, new CultureInfo("fr-CA")));
    }
}
