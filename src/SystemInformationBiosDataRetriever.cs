using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Torritix.Common;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;

namespace Torritix.TechHub.Plugins;

/// <summary>
///     Contains information about computer BIOS and base board.
/// </summary>
public class SystemInformationBiosDataRetriever : ISystemInformationBiosDataRetriever
{
    // This list maps certain manufacturers to their prefix codes
    private static readonly List<(string Name, string Prefix)> _manufacturerInitialNameToPrefix =
    [
        ("Acer", "ACE"),
        ("ASUS", "ASU"),
        ("HP", "HPQ"),
        ("LENOVO", "LEN"),
        ("Microsoft", "MRS"),
        ("Panasonic", "PAN")
    ];

    /// <summary>
    /// Fields are only read through the getters below and are never reassigned after construction.
    /// </summary>
    private readonly string _biosVersion;
    private readonly sbyte? _chassisType;
    private readonly string _systemProductName;
    private readonly string _systemServiceTag;
    private readonly string _baseboardProductName;
    private readonly string _baseboardSerialNumber;
    private readonly string _baseboardVersion;
    private readonly string _baseboardPpid;
    private readonly string _assetTag;
    private readonly string _manufacturer;
    private readonly DateTime? _manufactureDate;
    private readonly DateTime? _firstPowerOnDate;

    /// <summary>
    ///     Reads the BIOS and base board data once, from the SMBIOS instance of the platform services and from WMI.
    /// </summary>
    /// <param name="cps">Common platform services.</param>
    public SystemInformationBiosDataRetriever(ICommonPlatformServices cps)
    {
        var smBios = cps.SmBiosInstance;
        _biosVersion = smBios?.GetBiosVersion();
        _chassisType = smBios?.GetChassisType();
        _systemProductName = smBios?.GetSystemProductName();
        _baseboardProductName = smBios?.GetBaseboardProductName();
        _baseboardSerialNumber = smBios?.GetBaseboardSerialNumber();
        _baseboardVersion = smBios?.GetBaseboardVersion();
        _baseboardPpid = smBios?.GetBaseboardPpid();
        _manufactureDate = smBios?.GetManufactureDate();
        _firstPowerOnDate = smBios?.GetFirstPowerOnDate();
        _assetTag = ValidateAssetTag(smBios?.GetAssetTag());
        _manufacturer = GetManufacturer();
        // A Torritix machine has no custom service tag: its BIOS serial number is the service tag.
        var customServiceTag = GetCustomServiceTagIfNonTorritix();
        _systemServiceTag = string.IsNullOrEmpty(customServiceTag) ? GetSerialNumber() : customServiceTag;
    }

    public string GetBiosVersion() => _biosVersion;

    public sbyte? GetChassisType() => _chassisType;

    public string GetSystemProductName() => _systemProductName;

    public string GetSystemServiceTag() => _systemServiceTag;

    public string GetBaseboardProductName() => _baseboardProductName;

    public string GetBaseboardSerialNumber() => _baseboardSerialNumber;

    public string GetBaseboardVersion() => _baseboardVersion;

    public string GetBaseboardPpid() => _baseboardPpid;

    public string GetAssetTag() => _assetTag;

    public DateTime? GetManufactureDate() => _manufactureDate;

    public DateTime? GetFirstPowerOnDate() => _firstPowerOnDate;

    public string GetSystemManufacturer() => _manufacturer;

    /// <summary>
    ///     Gets the serial number from the BIOS.
    /// </summary>
    /// <returns>
    ///     A string containing the serial number from the BIOS. It represents the service tag for Torritix devices.
    /// </returns>
    private static string GetSerialNumber()
    {
        using var managementObjects = new SmarterWmiHelper("Win32_BIOS").Get();
        var biosObject = managementObjects?.Cast<ManagementObject>().FirstOrDefault();
        return biosObject?.GetValueOrDefault<string>("serialnumber") ?? string.Empty;
    }

    /// <summary>
    ///     Gets the machine manufacturer.
    /// </summary>
    /// <returns>
    ///     A string containing the Machine Manufacturer.
    /// </returns>
    private static string GetManufacturer()
    {
        using var managementObjects = new SmarterWmiHelper("Win32_ComputerSystem").Get();
        var computerInfoObject = managementObjects?.Cast<ManagementObject>().FirstOrDefault();
        return computerInfoObject?.GetValueOrDefault<string>("Manufacturer") ?? string.Empty;
    }

    /// <summary>
    ///     Maps the manufacturer name to a three-letter prefix code.
    /// </summary>
    /// <param name="manufacturer"> Name of the manufacturer</param>
    /// <returns></returns>
    private static string MapManufacturerCode(string manufacturer)
    {
        // First entry whose name is a case-insensitive prefix of the manufacturer wins. With no
        // match, Prefix is null and "MSC" is used.
        return _manufacturerInitialNameToPrefix
                   .FirstOrDefault(item => manufacturer.StartsWith(item.Name, StringComparison.OrdinalIgnoreCase)).Prefix ??
               "MSC";
    }

    /// <summary>
    ///     Gets the custom service tag for non-torritix machines
    /// </summary>
    /// <returns>
    ///     A string containing the custom service tag.If the machine is a Torritix Machine, empty string will be returned.
    /// </returns>
    private static string GetCustomServiceTagIfNonTorritix()
    {
        // Upper-cases first, so the prefix test ignores case.
        static bool IsTorritixMachine(string s) => s.ToUpper() switch
                                               {
                                                   var str when str.StartsWith("TORRITIX")      => true,
                                                   var str when str.StartsWith("CYBEREL") => true,
                                                   _                                        => false
                                               };

        var serialNumber = GetSerialNumber();
        var manufacturer = GetManufacturer();

        // Order matters. The manufacturer check for the own-brand case runs before any prefix
        // mapping. For example, "HP" with serial "ABC" gives "HPQ-ABC".
        if (string.IsNullOrEmpty(serialNumber) && string.IsNullOrEmpty(manufacturer))
        {
            return string.Empty;
        }

        // With no manufacturer, the raw serial is returned without a prefix.
        if (string.IsNullOrEmpty(manufacturer))
        {
            return serialNumber;
        }

        if (IsTorritixMachine(manufacturer))
        {
            return string.Empty;
        }

        // Manufacturer known but no serial: only the three-letter code is returned.
        if (string.IsNullOrEmpty(serialNumber))
        {
            return MapManufacturerCode(manufacturer);
        }

        return MapManufacturerCode(manufacturer) + "-" + serialNumber;
    }

    /// <summary>
    ///     Validates assetTag is not empty, is not null or is it contains spaces.
    /// </summary>
    /// <returns>
    ///     A string containing the validated assettag.
    /// </returns>
    private static string ValidateAssetTag(string assetTag)
    {
        // Returns null for null, empty or all-space tags, and otherwise returns the tag unchanged.
        if (string.IsNullOrEmpty(assetTag))
        {
            return null;
        }

        if (assetTag.Count(c => c == ' ') != assetTag.Length)
        {
            return assetTag;
        }

        return null;
    }
}
