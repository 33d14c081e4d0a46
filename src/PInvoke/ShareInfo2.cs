using System.Runtime.InteropServices;

namespace Torritix.TechHub.Plugins.PInvoke;

/// <summary>
///     SHARE_INFO_2: one share as NetShareEnum returns it at level 2.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct ShareInfo2
{
    [MarshalAs(UnmanagedType.LPWStr)] public string NetName;
    public uint ShareType;
    [MarshalAs(UnmanagedType.LPWStr)] public string Remark;
    public int Permissions;
    public int MaxUsers;
    public int CurrentUsers;
    [MarshalAs(UnmanagedType.LPWStr)] public string Path;
    [MarshalAs(UnmanagedType.LPWStr)] public string Password;
}
