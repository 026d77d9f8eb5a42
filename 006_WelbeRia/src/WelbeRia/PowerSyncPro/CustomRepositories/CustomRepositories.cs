namespace WelbeRia.PowerSyncPro.CustomRepositories;

public interface IDirectoryRepository
{
}

public interface IRunbooksRepository
{
}
