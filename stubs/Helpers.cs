// Replacement of the SDK's helpers: the retrievers' base class, the WMI query helper and the registry helper.
// WMI is answered by the System.Management replacement and the registry by the stand-in machine's "registry"
// section.
using System;
using System.Collections.Generic;
using System.Management;
using StandIns;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>Base class of the retrievers, holding the log that the host hands them.</summary>
public class DebugExProperty(IDtpLog log)
{
    protected IDtpLog Log { get; } = log;
}

public static class WmiQueryHelper
{
    /// <summary>Every instance of a class in the scope, or null when the query fails.</summary>
    public static ManagementObjectCollection GetWmiData(string scope, string className)
    {
        try
        {
            return new ManagementObjectSearcher(scope, $"SELECT * FROM {className}").Get();
        }
        catch (ManagementException)
        {
            return null;
        }
    }
}

/// <summary>An open registry key of the stand-in machine.</summary>
public sealed class RegistryKeyStandIn(IDictionary<string, object> values) : IDisposable
{
    public object GetValue(string name) => GetValue(name, null);

    public object GetValue(string name, object defaultValue) => values.TryGetValue(name, out var value) ? value : defaultValue;

    public void Dispose()
    {
    }
}

public static class RegistryHelper
{
    /// <summary>Opens a key by its full path, such as HKEY_LOCAL_MACHINE\SOFTWARE\...; null where it does not exist.</summary>
    public static RegistryKeyStandIn OpenRegistryKeyFromFullName(string fullName) =>
        StandInMachine.Registry.TryGetValue(fullName, out var values) ? new RegistryKeyStandIn(values) : null;

    public static string GetRegKeyString(RegistryKeyStandIn key, string name, string defaultValue) =>
        key?.GetValue(name)?.ToString() ?? defaultValue;

    public static int GetRegKeyInt(RegistryKeyStandIn key, string name, int defaultValue) =>
        key?.GetValue(name) is int value ? value : defaultValue;
}
