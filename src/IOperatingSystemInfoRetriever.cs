namespace Torritix.TechHub.Plugins;

/// <summary>
///     Collects the operating system information of a device.
/// </summary>
public interface IOperatingSystemInfoRetriever
{
    /// <summary>
    ///     Gets one operating system snapshot.
    /// </summary>
    OperatingSystemInfoEx GetOperatingSystemInfo();
}
