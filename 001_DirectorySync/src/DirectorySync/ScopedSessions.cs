using System;

namespace DirectorySync
{
    public interface IScopedSession : IScopeContext, IDisposable
    {
        ISession OpenSession(string name);
    }

    public interface IScopedSession2 : ISearchSession, IDisposable
    {
        ISession OpenSession(string name);
    }

    public interface IScopedSession3 : IAsyncDirectoryClient
    {
        ISession OpenSession(string name);
    }

    public interface IScopedSession4 : IChangeQuery, IDisposable
    {
        ISession OpenSession(string name);
    }
}
