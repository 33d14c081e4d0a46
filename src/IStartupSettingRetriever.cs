using System.Collections.Generic;

namespace Torritix.TechHub.Plugins;

/// <summary>
///     Retrieves user and system startup setting details.
/// </summary>
public interface IStartupSettingRetriever
{
    /// <summary>
    ///     Gets every startup command, or null on failure.
    /// </summary>
    IEnumerable<StartupSettingInfoEx> GetAllStartupSettingInfo();
}
