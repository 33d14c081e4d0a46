using System;
using System.ComponentModel;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Plugins;

/// <summary>
///     This class will gather network share information on the system
/// </summary>
[DisplayName("Plugin Network Share Class.")]
[Description("This class will gather network share information from: Win32_Share class")]
public class NetworkShareInfoEx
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
    ///     Blueprint for the collected network share information.
    /// </summary>
    public NetworkShareInfo Data { get; set; }
}
