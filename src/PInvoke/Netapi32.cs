using System.Runtime.InteropServices;

namespace Torritix.TechHub.Plugins.PInvoke;

/// <summary>
///     The network management functions of netapi32.dll.
/// </summary>
public static class Netapi32
{
    /// <summary>
    ///     Retrieves the shares of a server. At level 2 the buffer holds SHARE_INFO_2 records, which the caller
    ///     frees with NetApiBufferFree.
    /// </summary>
    [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
    public static extern int NetShareEnum(string serverName, int level, out nint bufPtr, int prefMaxLen,
        out int entriesRead, out int totalEntries, ref int resumeHandle);

    /// <summary>
    ///     Frees a buffer that a network management function allocated.
    /// </summary>
    [DllImport("netapi32.dll")]
    public static extern int NetApiBufferFree(nint buffer);
}
