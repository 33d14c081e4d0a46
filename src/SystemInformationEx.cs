/*
 * Holds one system-information snapshot, with an instance identifier and the time it was
 * collected.
 */
using System;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using SystemInformation = Torritix.TechHub.Datatypes.SystemInformation;

namespace Torritix.TechHub.Plugins;

public class SystemInformationEx
{
    public string InstanceId { get; set; }

    public DateTimeOffset CollectionTime { get; set; }

    public SystemInformation Info { get; set; }
}
