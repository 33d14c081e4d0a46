using System;
using System.ComponentModel;
using Torritix.TechHub.Datatypes;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Wraps one standby/hibernate snapshot with its collection time.
/// </summary>
[DisplayName("Plugin Standby Hibernate Class.")]
[Description("This class will gather standby and hibernate information from: GetPwrCapabilities, CallNtPowerInformation, PowerGetActiveScheme")]
public class StandbyHibernateInfoEx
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
    ///     Blueprint for the collected standby and hibernate information.
    /// </summary>
    public StandbyHibernateInfo Info { get; set; }
}
