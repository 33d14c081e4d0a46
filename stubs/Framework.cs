// Replacement of the client framework's WMI helper (WmiHelper), the capability names (ApplicationCapabilities)
// and the power status helper (PowerStatusHelper), which answers from the stand-in machine's "power" section.
using System;
using System.Management;
using StandIns;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

namespace Torritix.Client.Framework.Common
{
    /// <summary>Queries every instance of one class in a scope of a machine ("." is the local one).</summary>
    public sealed class WmiHelper : IDisposable
    {
        public WmiHelper(string scope, string className, string machine = ".") =>
            Collection = WmiQueryHelper.GetWmiData($@"\\{machine}\{scope}", className);

        /// <summary>The instances, or null when the query failed.</summary>
        public ManagementObjectCollection Collection { get; }

        public void Dispose() => Collection?.Dispose();
    }
}

namespace Torritix.Common
{
    public static class ApplicationCapabilities
    {
        public const string SystemBoard = "SystemBoard";
        public const string StandbyHibernate = "StandbyHibernate";
        public const string Software = "Software";
        public const string Security = "Security";
        public const string OperatingSystem = "OperatingSystem";
    }
}

namespace Torritix.TechHub.Common.Utilities.Helpers
{
    public enum PowerStatus
    {
        Unknown,
        AC,
        DC
    }

    public static class PowerStatusHelper
    {
        /// <summary>Whether the machine runs on AC or on battery (DC) power.</summary>
        public static PowerStatus GetCurrentPowerStatus() =>
            Enum.TryParse<PowerStatus>(StandInMachine.PowerStatus, true, out var status) ? status : PowerStatus.Unknown;
    }
}
