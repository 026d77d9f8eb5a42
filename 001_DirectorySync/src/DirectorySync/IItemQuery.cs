using System;
using System.Collections.Generic;

namespace DirectorySync
{
    public interface IItemQuery : IDisposable
    {
        IList<DirectoryItem> ListItems(DirectoryContext context);

        void SetFilter(ItemFilter filter);
    }
}
