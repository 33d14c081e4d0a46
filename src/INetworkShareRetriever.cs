using System.Collections.Generic;

namespace Torritix.TechHub.Plugins;

/// <summary>
///     Retrieves the network shares of the local system.
/// </summary>
public interface INetworkShareRetriever
{
    /// <summary>
    ///     Gets every network share, or null on failure.
    /// </summary>
    IEnumerable<NetworkShareInfoEx> GetAllNetworkShareInfo();
}
