using Abp.Application.Services.Dto;

namespace WelbeRia.PowerSyncPro.MigrationAgent.Dtos;

public class BatchDto : EntityDto<Guid>
{
    public string Name { get; set; }
}

public class RunbookNameDto : EntityDto<Guid>
{
    public string Name { get; set; }
}

public class RunbookDto : EntityDto<Guid>
{
    public string Name { get; set; }
}

public class CreateOrEditBatchDto : EntityDto<Guid>
{
}

public class CreateOrEditRunbookDto : EntityDto<Guid>
{
    public string Name { get; set; }

    public List<int> SourceDirectoryIds { get; set; }

    public int? TargetDirectoryId { get; set; }

    public bool AllowOnServerOS { get; set; }
}

public class PrerequisiteRunbookDto : EntityDto<Guid>
{
    public string Name { get; set; }

    public bool IsSelected { get; set; }
}

public class TimezoneTypeDto
{
}

public class RunbookFileInformationDto
{
    public byte[] Content { get; set; }

    public string FileName { get; set; }
}

public class BatchRequestDto
{
}

public class RunbookRequestDto
{
}

public class GetAllBatchesRequest
{
}

public class GetRunbookNameRequest
{
}

public class GetRunbookPrerequisiteOptions
{
    public Guid RunbookId { get; set; }
}

public class GetAllMigrationProgressDetailRequest : PagedResultRequestDto
{
}

public class GetMigrationProgressLogsRequest : PagedResultRequestDto
{
}

public class GetCheckTranslationEntriesRequest : PagedResultRequestDto
{
}

public class RunbookOptionsAndSettingsDto
{
    public bool DoNotRunCompletionPhase { get; set; }

    public WelbeRia.PowerSyncPro.Agents.Dtos.Runbooks.ApplicationSettingAction SetProxyAutoDetect { get; set; }

    public string CompletionCommandPackageFile { get; set; }

    public bool UninstallAgent { get; set; }
}
