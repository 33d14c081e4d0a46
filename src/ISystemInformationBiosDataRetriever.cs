using System;

namespace Torritix.TechHub.Plugins;

/// <summary>
///     Contains information about computer BIOS and base board.
/// </summary>
public interface ISystemInformationBiosDataRetriever
{
    string GetBiosVersion();

    sbyte? GetChassisType();

    string GetSystemProductName();

    string GetSystemServiceTag();

    string GetBaseboardProductName();

    string GetBaseboardSerialNumber();

    string GetBaseboardVersion();

    string GetBaseboardPpid();

    string GetAssetTag();

    DateTime? GetManufactureDate();

    DateTime? GetFirstPowerOnDate();

    string GetSystemManufacturer();
}
