using System.IO;
using StandIns;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Xunit;

// The stand-in machine is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.TechHub.Plugins.Tests;

/// <summary>Loads a machine file that a test writes, as the example host loads its own.</summary>
internal static class Machine
{
    public static readonly IDtpLog Log = new ConsoleDtpLog();

    public static void Load(string json)
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, json);
        StandInMachine.Load(path);
        File.Delete(path);
    }

    /// <summary>A machine whose root\cimv2 holds the given classes, given as JSON members.</summary>
    public static void LoadWmi(string classes, string rest = "") =>
        Load($$"""{ "wmi": { "root\\cimv2": { {{classes}} } } {{rest}} }""");
}
