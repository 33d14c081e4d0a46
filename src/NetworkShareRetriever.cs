using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins;

/// <summary>
///     Retrieves the network shares of the local system.
/// </summary>
public class NetworkShareRetriever : DebugExProperty, INetworkShareRetriever
{
    private readonly IDtpLog _log;

    /// <summary>Initialize a new instance of the NetworkShareRetriever.</summary>
    /// <param name="log">Logger instance.</param>
    public NetworkShareRetriever(IDtpLog log) : base(log)
    {
        _log = log;
    }

    /// <inheritdoc />
    public IEnumerable<NetworkShareInfoEx> GetAllNetworkShareInfo()
    {
        // Every share item gets the same three capability tags.
        var capability = new[] { "NetworkShare", "Security", "Software" };
        try
        {
            var networkSharesRetrieved = new List<NetworkShareInfoEx>();

            // Shares are read for the local machine only.
            foreach (var element in FetchNetworkSharesInfo(Environment.MachineName))
            {
                NetworkShareInfoEx networkShare = new()
                {
                    ItemId = new ItemId("NetworkShare_" + element.NetName?.Replace("$", string.Empty)),
                    CollectionTime = DateTime.UtcNow,
                    Data = new NetworkShareInfo
                    {
                        Name = element.NetName,
                        Path = element.Path,
                        Description = element.Remark,
                        ActiveConnections = (uint) element.CurrentUsers,
                        IsAdministrative = element.ShareType == 0x80000000u ||
                                           (element.ShareType & 0xFFu) == 3u,
                        Capability = { capability }
                    }
                };
                networkSharesRetrieved.Add(networkShare);
            }

            return networkSharesRetrieved;
        }
        catch (Exception e)
        {
            _log.Error("Failure during the collection of Operating System information.")
                .Debug($"{nameof(GetAllNetworkShareInfo)}: {e}");
            // A failure returns null rather than an empty list, so callers must check for both.
            return null;
        }
    }

    /// <summary>
    ///     Spot of the NetShareEnum function of the LAN Manager network management application programming interface (API)
    ///     which is used to acquire network share information
    /// </summary>
    /// <param name="serverName">
    ///     Pointer to a constant string that specifies the name of the server on which the function is to
    ///     execute
    /// </param>
    private static List<PInvoke.ShareInfo2> FetchNetworkSharesInfo(string serverName)
    {
        // Initializing the necessary required variables
        var retValue = new List<PInvoke.ShareInfo2>();
        // NetShareEnum writes the number of entries read into this out parameter. That count sets
        // the loop bound below.
        var entriesRead = 0;
        var totalEntries = 0;
        var resumeHandle = 0;
        var networkShareBuffer = nint.Zero;

        // Fetching the network share information
        _ = PInvoke.Netapi32.NetShareEnum(serverName, 2, out networkShareBuffer, -1, out entriesRead,
            out totalEntries, ref resumeHandle);

        // When no entries were read, nothing is marshalled and an empty list is returned.
        if (entriesRead > 0)
        {
            var networkShareInfo2Size = Marshal.SizeOf(typeof(PInvoke.ShareInfo2));
            var shareInfoBaseAddress = networkShareBuffer.ToInt64();
            // The records sit back to back in the buffer, so each one starts at the base address
            // plus i times the struct size. For example, with a 32-byte struct the third record
            // starts at base + 64.
            for (var i = 0; i < entriesRead; i++)
            {
                var networkShareInfo2 = new nint(shareInfoBaseAddress);
                retValue.Add(
                    (PInvoke.ShareInfo2) Marshal.PtrToStructure(networkShareInfo2, typeof(PInvoke.ShareInfo2)));
                //  Adding the size to the pointer's base address will give the next structure in the buffer
                shareInfoBaseAddress += networkShareInfo2Size;
            }
        }

        // The API returns an array of ShareInfo structures, each having the network share information
        _ = PInvoke.Netapi32.NetApiBufferFree(networkShareBuffer);

        return retValue;
    }
}
