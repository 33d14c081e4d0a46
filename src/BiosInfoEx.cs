using System;
using System.ComponentModel;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Wraps one BIOS snapshot with its identifier and collection time. GetBiosInfo fills it from both
/// Win32_Bios and the SMBIOS instance of the platform services.
/// </summary>
[DisplayName("BIOS Information Class.")]
[Description("This class will gather BIOS-related information from a device including BIOS version, vendor, characteristics, and more.")]
public class BiosInfoEx
{
    /// <summary>
    ///     Instance identifier with Context.
    /// </summary>
    public ItemId ItemId { get; set; }

    /// <summary>
    ///     Time at which the item was collected.
    /// </summary>
    public DateTimeOffset CollectionTime { get; set; }

    /// <summary>
    ///     Blueprint for the collected BIOS Information.
    /// </summary>
    public BiosInfo Info { get; set; }
}
