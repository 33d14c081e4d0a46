namespace Torritix.TechHub.Plugins;

/// <summary>
///     Gathers information about the system board.
/// </summary>
public interface ISystemboardRetriever
{
    /// <summary>
    ///     Gets the system board details, including the boot mode and the UEFI secure boot details.
    /// </summary>
    SystemboardDataEx GetAllSystemboardData();
}
