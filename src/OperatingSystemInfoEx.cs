using System;
using System.ComponentModel;
using Torritix.TechHub.Datatypes;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Wraps one operating system snapshot with its collection time. Unlike the BIOS and share
/// wrappers, its identifier is a plain string and not an ItemId.
/// </summary>
[DisplayName("Plugin Operating System Class.")]
[Description(
    "This class will gather operating system-related information from: Win32_OperatingSystem class, System.Diagnostics, System.Runtime.InteropServices")]
public class OperatingSystemInfoEx
{
    /// <summary>
    ///     Instance identifier
    /// </summary>
    public string InstanceId { get; set; }

    /// <summary>
    ///     Time at which the item was collected.
    /// </summary>
    public DateTimeOffset CollectionTime { get; set; }

    /// <summary>
    ///     Blueprint for the collected operating system information.
    /// </summary>
    public OperatingSystemInfo Info { get; set; }
}
