using Microsoft.EntityFrameworkCore;

namespace WelbeRia.PowerSyncPro.EntityFrameworkCore;

/// <summary>The server's database (PostgreSQL through Npgsql); the server creates it and its tables at start.</summary>
public class PowerSyncProDbContext : DbContext
{
    public PowerSyncProDbContext(DbContextOptions<PowerSyncProDbContext> options)
        : base(options)
    {
    }
}
