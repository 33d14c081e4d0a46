using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Client.Framework.Common;
using Torritix.Common;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Google.Protobuf;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Pairs system board data with an instance id and collection time.
/// </summary>
public class SystemboardDataEx
{
    public string InstanceId { get; set; }

    public DateTimeOffset CollectionTime { get; set; }

    public Datatypes.SystemboardInfo Data { get; set; }
}

/// <summary>
///     Performs WMI queries to gather information about the system board.
/// </summary>
public class SystemboardRetriever(IDtpLog log, ICommonPlatformServices cps) : DebugExProperty(log), ISystemboardRetriever
{
    private readonly IDtpLog _log = log;
    private readonly ISystemInformationBiosDataRetriever _smBiosData = new SystemInformationBiosDataRetriever(cps);

    /// <summary>
    ///     Computes the Baseboard EPPID.
    ///     <para><b>EPPID</b>: As described in WH_LLD_EPPID_Encoding_7.9.2110</para>
    ///     It consists of 3 components/parts (using the indexes shown):
    ///     <para /> - PPID         - positions as shown (1-2 and 8-10 in the EPPID): first 2 and last 3 characters of 14
    ///     are used
    ///     <para /> - Product Name - positions as shown (3-7 in the EPPID): all 6 characters of 6 are used
    ///     <para /> - Revision     - positions as shown (11-13 in the EPPID): all 3 characters of 3 are used
    ///     <para /> Full Baseboard <b>EPPID</b> value should look like <i>LA3KYBJ0007501E984639</i>
    /// </summary>
    /// <returns>
    ///     A <see cref="string" /> representing the Baseboard EPPID (also known as Torritix EPPID), otherwise <c>null</c> if
    ///     refused to
    ///     compute due to a problem.
    /// </returns>
    private string GetBaseboardEppid()
    {
        // The EPPID needs exactly 14 PPID characters, 6 product-name characters and 3 revision
        // characters. Anything else yields null.
        string ppid         = _smBiosData.GetBaseboardPpid();
        string productName  = _smBiosData.GetBaseboardProductName();
        string baseboardRev = _smBiosData.GetBaseboardVersion();

        _log.Trace($"parts for compiling 'BaseboardEPPID' - PPID: '{ppid}', Product Name: '{productName}', Revision: '{baseboardRev}'");

        // Checks run in order and only the first bad part is named in the log.
        string error = string.IsNullOrWhiteSpace(ppid) || ppid.Length != 14
                           ? "PPID"
                           : string.IsNullOrWhiteSpace(productName) || productName.Length != 6
                               ? "Product Name"
                               : string.IsNullOrWhiteSpace(baseboardRev) || baseboardRev.Length != 3
                                   ? "Revision"
                                   : null;

        if (error is not null)
        {
            _log.Error("Failure during the collection of Operating System information.")
                .Debug($"{nameof(GetBaseboardEppid)}: {error} is either in a wrong size, blank or null");
            return null;
        }

        // Result is PPID[0..2] + product name + PPID[2..14] + revision, giving 2+6+12+3 = 23
        // characters.
        return $"{ppid[0..2]}{productName}{ppid[2..7]}{ppid[7..10]}{ppid[10..14]}{baseboardRev}";
    }

    // Retrieves the system boot mode from the UEFISecureBootEnabled Registry (Exist=UEFI, Non-Exist=Legacy)
    private void PopulateSystemboardInfo(Datatypes.SystemboardInfo info)
    {
        bool isUEFISecureBootEnabled = false;
        string bootMode = "Legacy";

        try
        {
            // If the SecureBoot State key exists, boot mode is reported as UEFI. If it is missing,
            // boot mode stays "Legacy" and Secure Boot is false.
            using var regKey = RegistryHelper.OpenRegistryKeyFromFullName("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\SecureBoot\\State");
            // A missing or non-integer value counts as 0, meaning Secure Boot is off.
            var uefiSecureBootEnabled = regKey?.GetValue("UEFISecureBootEnabled", 0) as int? ?? 0;
            if (regKey is not null)
            {
                bootMode = "UEFI";
                if (uefiSecureBootEnabled == 1)
                {
                    isUEFISecureBootEnabled = true;
                }
            }

            using var helper = new WmiHelper("ROOT\\CIMV2", "win32_baseboard", ".");
            var baseboard = helper.Collection?.OfType<System.Management.ManagementObject>().ToList().FirstOrDefault();
            if (baseboard is null)
            {
                _log.Error("Failure during the collection of Operating System information.")
                    .Debug("Unknown error during WMI query");
                // Thrown into the catch below, so no board fields are set, including BootMode,
                // even though it was already determined.
                throw new NotSupportedException("Unknown error during WMI query");
            }

            info.BootMode = bootMode;
            info.IsUEFISecureBoot = isUEFISecureBootEnabled;
            info.Manufacturer = baseboard.GetValueOrDefault<string>("Manufacturer");
            info.Name = baseboard.GetValueOrDefault<string>("Product");
            info.Version = baseboard.GetValueOrDefault<string>("Version");
            info.SerialNumber = baseboard.GetValueOrDefault<string>("SerialNumber");
            info.IsHostingBoard = baseboard.GetValueOrDefault<bool>("HostingBoard");
            info.IsHotSwappable = baseboard.GetValueOrDefault<bool>("HotSwappable");
            info.IsPoweredOn = baseboard.GetValueOrDefault<bool>("PoweredOn");
            info.IsRemovable = baseboard.GetValueOrDefault<bool>("Removable");
            info.IsReplaceable = baseboard.GetValueOrDefault<bool>("Replaceable");
            info.IsRequiresDaughterBoard = baseboard.GetValueOrDefault<bool>("RequiresDaughterBoard");
            // The casts assume GetValueOrDefault<bool> filled these flags. Each true flag is also
            // added to FeatureFlags by name.
            if ((bool)info.IsHostingBoard)
            {
                info.FeatureFlags.Add("HostingBoard");
            }

            if ((bool)info.IsPoweredOn)
            {
                info.FeatureFlags.Add("PoweredOn");
            }

            if ((bool)info.IsRemovable)
            {
                info.FeatureFlags.Add("Removable");
            }

            if ((bool)info.IsReplaceable)
            {
                info.FeatureFlags.Add("Replaceable");
            }

            if ((bool)info.IsHotSwappable)
            {
                info.FeatureFlags.Add("HotSwappable");
            }

            if ((bool)info.IsRequiresDaughterBoard)
            {
                info.FeatureFlags.Add("RequiresDaughterBoard");
            }

            // Null when any EPPID part has the wrong length. The raw PPID is still stored on the
            // next line.
            info.BaseboardEPPID = GetBaseboardEppid();
            info.BaseboardPPID = _smBiosData.GetBaseboardPpid();
            info.Capability.Add("SystemBoard");
            info.Description = "Systemboard";
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Operating System information.")
                .Debug($"{nameof(PopulateSystemboardInfo)}: An exception occurred : {ex}");
        }
    }

    /// <summary>
    ///     Retrieves the systemboard WMI class properties, including the boot mode and the UEFI secure boot details.
    /// </summary>
    /// <returns>
    ///     A <see cref="SystemboardDataEx" /> that includes the system board details.
    /// </returns>
    public SystemboardDataEx GetAllSystemboardData()
    {
        SystemboardDataEx systemboardData = new()
        {
            CollectionTime = DateTimeOffset.UtcNow,
            InstanceId = ApplicationCapabilities.SystemBoard,
            Data = new Datatypes.SystemboardInfo()
        };
        // Fills Data in place. On failure the returned object carries a partly filled or empty
        // SystemboardInfo, never null.
        PopulateSystemboardInfo(systemboardData.Data);

        return systemboardData;
    }
}
