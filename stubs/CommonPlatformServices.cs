// Replacement of the host's common platform services interface and its SMBIOS interface, with a stand-in
// implementation that answers from the stand-in machine's "smbios" section (no section: no SmBiosInstance).
using System;
using System.Globalization;
using System.Text.Json;
using StandIns;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces
{
    /// <summary>The platform services that the host hands the retrievers.</summary>
    public interface ICommonPlatformServices
    {
        /// <summary>The SMBIOS tables of the machine, null where they cannot be read.</summary>
        ISmBios SmBiosInstance { get; }
    }

    /// <summary>Values of the SMBIOS tables.</summary>
    public interface ISmBios
    {
        string GetBiosVersion();

        ulong? GetBiosRomSize();

        string GetBiosAddressSegment();

        sbyte? GetChassisType();

        string GetSystemProductName();

        string GetBaseboardProductName();

        string GetBaseboardSerialNumber();

        string GetBaseboardVersion();

        string GetBaseboardPpid();

        string GetAssetTag();

        DateTime? GetManufactureDate();

        DateTime? GetFirstPowerOnDate();
    }
}

namespace StandIns
{
    public class StandInPlatformServices : ICommonPlatformServices
    {
        public ISmBios SmBiosInstance => StandInMachine.SmBios is null ? null : new StandInSmBios();
    }

    internal class StandInSmBios : ISmBios
    {
        public string GetBiosVersion() => Text("BiosVersion");

        public ulong? GetBiosRomSize() => Value("BiosRomSize")?.GetUInt64();

        public string GetBiosAddressSegment() => Text("BiosAddressSegment");

        public sbyte? GetChassisType() => Value("ChassisType")?.GetSByte();

        public string GetSystemProductName() => Text("SystemProductName");

        public string GetBaseboardProductName() => Text("BaseboardProductName");

        public string GetBaseboardSerialNumber() => Text("BaseboardSerialNumber");

        public string GetBaseboardVersion() => Text("BaseboardVersion");

        public string GetBaseboardPpid() => Text("BaseboardPpid");

        public string GetAssetTag() => Text("AssetTag");

        public DateTime? GetManufactureDate() => Date("ManufactureDate");

        public DateTime? GetFirstPowerOnDate() => Date("FirstPowerOnDate");

        private static JsonElement? Value(string name) =>
            StandInMachine.SmBios.TryGetValue(name, out var value) && value.ValueKind != JsonValueKind.Null ? value : null;

        private static string Text(string name) => Value(name)?.GetString();

        private static DateTime? Date(string name) =>
            Text(name) is { } date ? DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal) : null;
    }
}
