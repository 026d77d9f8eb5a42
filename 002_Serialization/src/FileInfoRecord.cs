using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices.ComTypes;

namespace Serialization;

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.106+a37a0b4b70")]
internal struct FileInfoRecord
{
    internal MutableCharPointer Category;
    internal uint Size;
    internal FILETIME LastWriteTime;
    internal Guid Id;
    internal long CreatedTicks;
    internal long ModifiedTicks;
}
