using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.Web.Models.SingleObjectReport;

namespace WelbeRia.PowerSyncPro.Web.Views;

/// <summary>The directories a report page offers for choice.</summary>
public static class DirectoryRepository
{
    public static IEnumerable<DirectoryDto> GetDirectories(SingleObjectReportViewModel model)
    {
        return model.Directories ?? Array.Empty<DirectoryDto>();
    }
}

public static class DirectoryTextFormatter
{
    public static string GetDisplayText(DirectoryDto directory)
    {
        return directory.Name;
    }
}
