/*
 * Collects BIOS details for the local device by combining the Win32_Bios WMI object with values
 * read from the common platform services' SmBiosInstance, and returns them in a BiosInfoEx stamped
 * with the UTC collection time. GetBiosInfo returns null when the query does not yield exactly one
 * object, and also when any exception is raised, which it logs first. Every characteristic code
 * reported by WMI is kept as a number. Codes found in the lookup table also add a readable name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Google.Protobuf.WellKnownTypes;

namespace Torritix.TechHub.Plugins;

/// <summary>
///     Provides the collection of BIOS information of a device using Windows Management Instrumentation (WMI).
/// </summary>
public class BiosInfoRetriever : DebugExProperty, IBiosInfoRetriever
{
    /// <summary>
    /// The same logger is passed to the base class and is used here to report collection failures.
    /// </summary>
    private readonly IDtpLog _log;
    /// <summary>
    /// Supplies SmBiosInstance, which may be null. In that case ?. makes the version and ROM size
    /// null, and AddressSegment becomes just "0x".
    /// </summary>
    private readonly ICommonPlatformServices _cps;

    // Below list's index maps each BIOS Characteristic with its value
    private readonly Dictionary<ushort, string> _biosCharacteristics = new()
    {
        { 1, "Reserved" },
        { 2, "Unknown" },
        { 3, "BIOS Characteristics Not Supported" },
        { 4, "ISA is supported" },
        { 5, "MCA is supported" },
        { 6, "EISA is supported" },
        { 7, "PCI is supported" },
        { 8, "PC Card (PCMCIA) is supported" },
        { 9, "Plug and Play is supported" },
        { 10, "APM is supported" },
        { 11, "BIOS is Upgradeable (Flash)" },
        { 12, "BIOS shadowing is allowed" },
        { 13, "VL-VESA is supported" },
        { 14, "ESCD support is available" },
        { 15, "Boot from CD is supported" },
        { 16, "Selectable Boot is supported" },
        { 17, "BIOS ROM is socketed" },
        { 18, "Boot From PC Card (PCMCIA) is supported" },
        { 19, "EDD (Enhanced Disk Drive) Specification is supported" },
        { 20, "Int 13h - Japanese Floppy for NEC 9800 1.2mb (3.5\", 1k Bytes/Sector, 360 RPM) is supported" },
        { 21, "Int 13h - Japanese Floppy for Toshiba 1.2mb (3.5\", 360 RPM) is supported" },
        { 22, "Int 13h - 5.25\" / 360 KB Floppy Services are supported" },
        { 23, "Int 13h - 5.25\" /1.2MB Floppy Services are supported" },
        { 24, "Int 13h - 3.5\" / 720 KB Floppy Services are supported" },
        { 25, "Int 13h - 3.5\" / 2.88 MB Floppy Services are supported" },
        { 26, "Int 5h, Print Screen Service is supported" },
        { 27, "Int 9h, 8042 Keyboard services are supported" },
        { 28, "Int 14h, Serial Services are supported" },
        { 29, "Int 17h, printer services are supported" },
        { 30, "Int 10h, CGA/Mono Video Services are supported" },
        { 31, "NEC PC-98" },
        { 32, "ACPI supported" },
        { 33, "USB Legacy is supported" },
        { 34, "AGP is supported" },
        { 35, "I2O boot is supported" },
        { 36, "LS-120 boot is supported" },
        { 37, "ATAPI ZIP Drive boot is supported" },
        { 38, "1394 boot is supported" },
        { 39, "Smart Battery supported" },
        { 40, "BIOS Boot Specification supported" },
        { 41, "Function key-initiated network boot supported" },
        { 42, "Enable Targeted Content Distribution" },
        { 43, "UEFI Specification Supported" }
    };

    /// <summary>
    ///     Initializes a new instance of the BiosInfoRetriever.
    /// </summary>
    /// <param name="log">Logger instance.</param>
    /// <param name="cps">Common platform services.</param>
    public BiosInfoRetriever(IDtpLog log, ICommonPlatformServices cps) : base(log)
    {
        _log = log;
        _cps = cps;
    }

    /// <inheritdoc />
    public BiosInfoEx GetBiosInfo()
    {
        try
        {
            var capability = new[] { "BIOS", "Firmware" };
            // The using declaration disposes the result collection when the method exits, on both
            // the success and exception paths.
            using var biosInformation = new SmarterWmiHelper("Win32_Bios").Get();
            // Exactly one BIOS object is required. Zero or several results return null without
            // logging anything.
            if (biosInformation is null || biosInformation.Count() != 1)
            {
                return null;
            }
            using var bios = biosInformation.Cast<ManagementObject>().First();
            // This throw happens inside the try block, so the catch below logs it and the caller
            // receives null rather than the exception.
            if (bios is null)
            {
                _log.Error("Failure during the collection of Operating System information.")
                    .Debug("Unknown error during Win32_bios WMI query");
                throw new NotSupportedException("Unknown error during WMI query");
            }
            // RomSizeInMegaBytes converts bytes to megabytes, for example 16777216 / 1024 / 1024 =
            // 16.0. A null SmBiosInstance carries null through both divisions. ReleaseDate falls
            // back to an empty string before conversion when WMI has no value.
            var biosInfoEx = new BiosInfoEx
            {
                ItemId = new ItemId("Bios"),
                CollectionTime = DateTimeOffset.UtcNow,
                Info = new BiosInfo
                {
                    Name = "BIOS",
                    Description = "Gets the details of the BIOS",
                    BiosFullVersion =_cps.SmBiosInstance?.GetBiosVersion(),
                    RomSizeInMegaBytes = _cps.SmBiosInstance
                        ?.GetBiosRomSize() / 1024.0 / 1024.0,
                    AddressSegment = @"0x" + _cps.SmBiosInstance?.GetBiosAddressSegment(),
                    ReleaseDate =
                        Timestamp.FromDateTime(bios.GetValueOrDefault("ReleaseDate", string.Empty).ConvertToUtcDateTime()),
                    Vendor = bios.GetValueOrDefault<string>("Manufacturer", null),
                    CurrentLanguage = bios.GetValueOrDefault<string>("CurrentLanguage", null)
                }
            };

            // The cast uses as, so a missing or non-array value yields null and the characteristic
            // lists stay empty.
            var biosChar = bios.Properties["BiosCharacteristics"].Value as Array;
            if (biosChar is not null)
            {
                // The explicit ushort loop variable casts each array element. For example, code 7
                // adds 7 to CharacteristicValues and "PCI is supported" to Characteristics.
                foreach (ushort characteristicValue in biosChar)
                {
                    biosInfoEx.Info.CharacteristicValues.Add(characteristicValue);
                    // A code outside the table, such as 44, is still recorded as a number but gets
                    // no name.
                    if (_biosCharacteristics.TryGetValue(characteristicValue, out var characteristicName ))
                    {
                        biosInfoEx.Info.Characteristics.Add(characteristicName);
                    }
                }
            }
            
            // Attaches the "BIOS" and "Firmware" tags after all other fields are filled.
            biosInfoEx.Info.Capability.Add(capability);

            return biosInfoEx;
        }
        catch (Exception e)
        {
            // Every failure in collection or mapping ends here, so callers must check for null
            // instead of catching exceptions.
            _log.Error("Failure during the collection of Operating System information.")
                .Debug(e, $"GetBiosInfo: An exception occurred while creating {nameof(BiosInfoEx)}.");
            return null;
        }
    }
}
