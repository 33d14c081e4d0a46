namespace Torritix.TechHub.Plugins;

/// <summary>
///     Collects the BIOS information of a device.
/// </summary>
public interface IBiosInfoRetriever
{
    /// <summary>
    ///     Gets the BIOS information, or null when it cannot be collected.
    /// </summary>
    BiosInfoEx GetBiosInfo();
}
