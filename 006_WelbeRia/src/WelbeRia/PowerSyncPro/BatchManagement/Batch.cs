using Abp.Domain.Entities;

namespace WelbeRia.PowerSyncPro.BatchManagement;

public class Batch : Entity<Guid>
{
}
