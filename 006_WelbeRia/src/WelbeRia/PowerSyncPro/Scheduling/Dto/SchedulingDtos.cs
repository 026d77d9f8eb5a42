namespace WelbeRia.PowerSyncPro.Scheduling.Dto;

public class ScheduleDto
{
}

public class StartTimeOptionDto
{
}
