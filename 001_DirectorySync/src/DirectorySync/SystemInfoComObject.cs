using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DirectorySync
{
    [ComImport]
    [Guid("927971F5-0939-11D1-8BE1-00C04FD8D503")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class SystemInfoComObject : IDirectoryOptions, IComProperties
    {
        [DispId(2)]
        public extern int PageSize
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: In]
            set;
        }

        [DispId(3)]
        public extern int TimeLimit
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [param: In]
            set;
        }
    }
}
