/*
 * Collects a snapshot of the Windows operating system's identity and settings into an
 * OperatingSystemInfoEx. GetOperatingSystemInfo is the single public entry point. It first fills
 * fields from the CurrentVersion registry key, the process environment and the current culture and
 * region. It then adds the OOBE end time, the WMI Win32_OperatingSystem data, the scheduled-defrag
 * task state and the Windows 10 build-name lookup. The order matters: the registry OOBE time must
 * be set before the WMI step, which only fills a still-null date. The combined OSVersion string
 * must come after WMI has supplied the name and languages. Most sources are wrapped so that a
 * failure is logged and yields an empty, zero, null or default value instead of ending the
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Win32;
using PInvoke;
using System.Management;
using DateTime = System.DateTime;
using Type = System.Type;
using System.Runtime.InteropServices;
using NetFwTypeLib;
using TaskScheduler;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Apart from the logger and two read-only tables, it keeps no state between calls, so every
    /// GetOperatingSystemInfo call builds and returns a new result object.
    /// </summary>
    public class OperatingSystemInfoRetriever : DebugExProperty, IOperatingSystemInfoRetriever
    {
        /// <summary>
        /// Compared with the defrag task's LastTaskResult; a match makes LastDefragmentTime null
        /// instead of a converted LastRunTime.
        /// </summary>
        private const uint ScheduledTaskHasNotRun = 0x00041303;

        /// <summary>
        /// The registry paths carry the hive name in front because they are opened through
        /// RegistryHelper.OpenRegistryKeyFromFullName rather than through a base key.
        /// </summary>
        private const String CurrentVersionKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const String UacRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
        private const String SystemRestoreRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore";
        private const String OobeEndTimeRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\OOBE\Stats";
        private const string NetworkFirewallManagerProgID = "HNetCfg.FwMgr";
        private const string Win32DesktopWMIClass = "Win32_Desktop";
        private const string ScreenSaverProperty = "ScreenSaverActive";
        private readonly IDtpLog _log;
        /// <summary>
        /// Both entries are appended to the result's Capability list on every call.
        /// </summary>
        private readonly string[] _operatingSystemCapabilities = { "OperatingSystem", "Software" };

        /// <summary>
        /// Keyed by the build number string exactly as the registry's CurrentBuildNumber holds it,
        /// such as "19045", so the lookup needs no parsing. Builds 22000 and up are in the same
        /// table because the lookup is gated only on a major version of "10". The inner Key values
        /// repeat across entries, which is harmless because they are never used as dictionary keys.
        /// </summary>
        private readonly Dictionary<string, WindowsEdition> _windows10Editions = new Dictionary<string, WindowsEdition>
        {
            { "10240", new WindowsEdition { Key = "th1", BuildNumber = "10240", Version = "1507", Codename = "TH1 (Threshold 1)", MarketName = "RTM" } },
            { "10586", new WindowsEdition { Key = "th2", BuildNumber = "10586", Version = "1511", Codename = "TH2 (Threshold 2)", MarketName = "November Update" } },
            { "14393", new WindowsEdition { Key = "rs1", BuildNumber = "14393", Version = "1607", Codename = "RS1 (RedStone 1)", MarketName = "Anniversary Update" } },
            { "15063", new WindowsEdition { Key = "rs2", BuildNumber = "15063", Version = "1703", Codename = "RS2 (RedStone 2)", MarketName = "Creators Update" } },
            { "16299", new WindowsEdition { Key = "rs3", BuildNumber = "16299", Version = "1709", Codename = "RS3 (RedStone 3)", MarketName = "Fall Creators Update" } },
            { "17134", new WindowsEdition { Key = "rs4", BuildNumber = "17134", Version = "1803", Codename = "RS4 (RedStone 4)", MarketName = "April 2018 Update" } },
            { "17763", new WindowsEdition { Key = "rs5", BuildNumber = "17763", Version = "1809", Codename = "RS5 (RedStone 5)", MarketName = "October 2018 Update" } },
            { "18362", new WindowsEdition { Key = "19h1", BuildNumber = "18362", Version = "1903", Codename = "19H1", MarketName = "May 2019 Update" } },
            { "18363", new WindowsEdition { Key = "19h2", BuildNumber = "18363", Version = "1909", Codename = "19H2", MarketName = "November 2019 Update" } },
            { "19041", new WindowsEdition { Key = "20h1", BuildNumber = "19041", Version = "2004", Codename = "20H1", MarketName = "May 2020 Update" } },
            { "19042", new WindowsEdition { Key = "20h2", BuildNumber = "19042", Version = "20H2", Codename = "20H2", MarketName = "October 2020 Update" } },
            { "19043", new WindowsEdition { Key = "21h1", BuildNumber = "19043", Version = "21H1", Codename = "21H1", MarketName = "May 2021 Update" } },
            { "19044", new WindowsEdition { Key = "21h2", BuildNumber = "19044", Version = "21H2", Codename = "21H2", MarketName = "November 2021 Update" } },
            { "19045", new WindowsEdition { Key = "22h2", BuildNumber = "19045", Version = "22H2", Codename = "22H2", MarketName = "October 2022 Update" } },
            { "22000", new WindowsEdition { Key = "21h2", BuildNumber = "22000", Version = "21H2", Codename = "Sun Valley", MarketName = "Windows 11" } },
            { "22621", new WindowsEdition { Key = "22h2", BuildNumber = "22621", Version = "22H2", Codename = "Sun Valley 2", MarketName = "Windows 11 2022 Update" } },
            { "22631", new WindowsEdition { Key = "23h2", BuildNumber = "22631", Version = "23H2", Codename = "Sun Valley 3", MarketName = "Windows 11 2023 Update" } },
        };

        /// <summary>
        /// The same logger goes to the base class and is kept here for the error-plus-debug logging
        /// used by every helper.
        /// </summary>
        public OperatingSystemInfoRetriever(IDtpLog log) : base(log)
        {
            _log = log;
        }

        /// <summary>
        /// Returns the codename and market name for a known build, or a pair of empty strings for
        /// an unknown build. For example, "19045" gives ("22H2", "October 2022 Update") and "12345"
        /// gives ("", ""). A null key makes TryGetValue throw; the catch turns that into the same
        /// empty pair.
        /// </summary>
        private Tuple<string, string> GetCodeNameAndMarketName(string currentOSBuildNumber)
        {
            try
            {
                if (_windows10Editions.TryGetValue(currentOSBuildNumber, out var value))
                    return Tuple.Create(value.Codename, value.MarketName);
            }
            catch (Exception e)
            {
                _log.Error("Failure during the collection of Operating System information.").Debug($"{nameof(GetCodeNameAndMarketName)}: An exception occurred while lookup by the key {currentOSBuildNumber} : {e}");
            }

            return Tuple.Create(string.Empty, string.Empty);
        }

        /// <summary>
        /// Opens the key, reads one value with an empty-string default, and disposes the key
        /// through the using declaration. Any exception, such as a missing key, is logged and also
        /// gives an empty string, so callers cannot tell a failure from an empty value.
        /// </summary>
        private string ReadStringValueFromRegistry(string path, string name)
        {
            try
            {
                using var key = RegistryHelper.OpenRegistryKeyFromFullName(path);
                return RegistryHelper.GetRegKeyString(key, name, string.Empty);
            }
            catch (Exception e)
            {
                _log.Error("Failure during the collection of Operating System information.").Debug(e, $"{nameof(ReadStringValueFromRegistry)}: An exception occurred while reading registry value under {path}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Same pattern as the string reader but with 0 as both the default and the failure result.
        /// Callers that test for 0 or 1, such as the UAC and restore-point flags, therefore treat
        /// an unreadable value exactly like a stored 0.
        /// </summary>
        private int ReadIntegerValueFromRegistry(string path, string name)
        {
            try
            {
                using var key = RegistryHelper.OpenRegistryKeyFromFullName(path);
                return RegistryHelper.GetRegKeyInt(key, name, 0);
            }
            catch (Exception e)
            {
                _log.Error("Failure during the collection of Operating System information.").Debug(e, $"{nameof(ReadIntegerValueFromRegistry)}: An exception occurred while reading registry value under {path}.");
                return 0;
            }
        }

        /// <summary>
        /// Decodes the binary EndTimeStamp value into a UTC protobuf Timestamp, or returns null. A
        /// missing value casts to a null array, so the Length check throws; that exception, like an
        /// out-of-range date part, lands in the catch and gives null.
        /// </summary>
        private Timestamp ReadOobeEndTimeFromRegistry()
        {
            try
            {
                using var key = RegistryHelper.OpenRegistryKeyFromFullName(OobeEndTimeRegistryPath);
                var endTimestampBinary = (byte[])key.GetValue("EndTimeStamp");
                // At least 16 bytes are needed because the last field read is a 2-byte value at
                // offset 14.
                if (endTimestampBinary.Length < 16)
                {
                    _log.Error("Failure during the collection of Operating System information.").Debug($"{nameof(ReadOobeEndTimeFromRegistry)}: The binary data from registry is malformed.");
                    return null;
                }
                // Each field is a little-endian 16-bit value; the order matches the Win32
                // SYSTEMTIME layout, so bytes 4 and 5 (the day of week) are skipped. For example,
                // bytes starting E7 07 05 00 at offsets 0 to 3 give year 2023 and month 5.
                // DateTimeKind.Utc is required because Timestamp.FromDateTime rejects any other
                // kind.
                var endTimestampDateTime = new DateTime(BitConverter.ToUInt16(endTimestampBinary, 0), // Year
                    BitConverter.ToUInt16(endTimestampBinary, 2), // Month
                    BitConverter.ToUInt16(endTimestampBinary, 6), // Day
                    BitConverter.ToUInt16(endTimestampBinary, 8), // Hour
                    BitConverter.ToUInt16(endTimestampBinary, 10), // Minute
                    BitConverter.ToUInt16(endTimestampBinary, 12), // Second
                    BitConverter.ToUInt16(endTimestampBinary, 14), // Millisecond
                    DateTimeKind.Utc);
                return Timestamp.FromDateTime(endTimestampDateTime);
            }
            catch (Exception e)
            {
                _log.Error("Failure during the collection of Operating System information.").Debug(e, $"{nameof(ReadOobeEndTimeFromRegistry)}: An exception occurred while reading registry value under " + OobeEndTimeRegistryPath + ".");
                return null;
            }
        }

        /// <summary>
        /// Queries Win32_OperatingSystem and returns its SerialNumber, or an empty string on any
        /// failure, including an empty result set.
        /// </summary>
        private string GetSerialNumber()
        {
            try
            {
                using var wmi = new WmiHelper(@"ROOT\CIMV2", "Win32_OperatingSystem");
                var m = wmi.Collection?.OfType<ManagementObject>().ToList().FirstOrDefault();
                if (m is null)
                {
                    _log.Error("Failure during the collection of Operating System information.").Debug("Unknown error during WMI query");
                    // The throw is caught by this method's own catch, so an empty WMI result is
                    // logged twice and still ends in an empty string.
                    throw new NotSupportedException("Unknown error during WMI query");
                }
                return m.GetValueOrDefault<string>("SerialNumber");
            }
            catch (Exception e)
            {
                _log.Error("Failure during the collection of Operating System information.").Debug(e, $"{nameof(GetSerialNumber)}: An exception occurred while accessing WMI.");
                return string.Empty;
            }
        }

        /// <summary>
        /// Copies the Win32_OperatingSystem properties into info in the order listed. An exception
        /// at any step stops the remaining assignments; fields already set keep their values and
        /// the caller continues.
        /// </summary>
        private void FillInByWMI(OperatingSystemInfo info)
        {
            //https://learn.microsoft.com/en-us/windows/win32/cimwin32prov/win32-operatingsystem
            //https://docs.microsoft.com/en-us/windows/win32/cimwin32prov/win32-logicaldisk
            //https://docs.microsoft.com/en-us/dotnet/api/system.management.managementbaseobject.getpropertyvalue?view=netcore-3.1
            try
            {
                using var wmi = new WmiHelper(@"ROOT\CIMV2", "Win32_OperatingSystem");
                var m = wmi.Collection?.OfType<ManagementObject>().ToList().FirstOrDefault();
                if (m is null)
                {
                    _log.Error("Failure during the collection of Operating System information.").Debug("Unknown error during WMI query");
                    throw new NotSupportedException("Unknown error during WMI query");
                }
                info.Name = m.GetValueOrDefault<string>("Caption");
                info.OSArchitecture = m.GetValueOrDefault<string>("OSArchitecture");
                info.Manufacturer = m.GetValueOrDefault<string>("Manufacturer");
                info.Version = m.GetValueOrDefault<string>("Version");
                info.MUILanguage.AddRange(m.GetValueOrDefault<string[]>("MUILanguages")); // ISO culture names
                info.OSLanguage = m.GetValueOrDefault<string>("OSLanguage");
                var localeStr = m.GetValueOrDefault<string>("Locale");
                // Locale is a hexadecimal LCID string, so it is parsed with HexNumber. For
                // example, "0409" gives 1033, and its culture's EnglishName becomes LocaleName. If
                // parsing fails, the raw string is still stored in Locale and LocaleName is set to
                // null.
                var parseable = int.TryParse(localeStr, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out var localeLcId);
                info.Locale = localeStr;
                info.LocaleName = parseable ? CultureInfo.GetCultureInfo(localeLcId).EnglishName : null;
                info.ServicePackMajorVersion = m.GetValueOrDefault<string>("ServicePackMajorVersion");
                info.ServicePackMinorVersion = m.GetValueOrDefault<string>("ServicePackMinorVersion");
                // The ??= keeps a date already taken from the registry OOBE value, so InstallDate
                // is used only when that read gave null.
                info.OobeDate ??= Timestamp.FromDateTime(m.GetValueOrDefault<string>("InstallDate").ConvertToUtcDateTime());
            }
            catch (Exception e)
            {
                _log.Error("Failure during the collection of Operating System information.").Debug(e, $"{nameof(FillInByWMI)}: An exception occurred while accessing WMI.");
            }
        }

        /// <summary>
        /// Runs one probe and turns any exception into a logged error plus default(T). T comes from
        /// the lambda, so a failed string probe gives null, the bool? firewall probe gives null,
        /// and the bool screensaver probe gives false.
        /// </summary>
        private T GetValue<T>(Func<T> func, string fieldName)
        {
            try
            {
                return func.Invoke();
            }
            catch(Exception ex)
            {
                _log.Error(ex, $"failed to get {fieldName}");
                return default;
            }
        }

        /// <summary>
        /// Builds the result in one object initializer, then applies later steps whose order is
        /// load-bearing. The OOBE date must be set before FillInByWMI, and the codename lookup and
        /// OSVersion string need values filled earlier. The opening registry key access and the
        /// physical-memory call are not wrapped, so exceptions there reach the caller.
        /// </summary>
        public OperatingSystemInfoEx GetOperatingSystemInfo()
        {
            object productIdPhysicalValue = null;
            Kernel32.GetPhysicallyInstalledSystemMemory(out var systemMemoryAsKiloBytes);
            var systemRestorePointInterval = ReadIntegerValueFromRegistry(SystemRestoreRegistryPath, "RPSessionInterval");

            // The key stays open until the method returns; a null key leaves
            // productIdPhysicalValue null.
            using var currentVersionKey = RegistryHelper.OpenRegistryKeyFromFullName(CurrentVersionKeyPath);
            if (currentVersionKey is not null)
            {
                productIdPhysicalValue = currentVersionKey.GetValue("ProductId");
            }

            // Substituting an empty string lets the ToString call in the initializer run without a
            // null check.
            if (productIdPhysicalValue == null)
                productIdPhysicalValue = string.Empty;

            // Memory is reported in kilobytes and divided twice with integer division. For
            // example, 16777216 KB gives 16384 and then 16 GB, while 12000000 KB gives 11718 and
            // then 11, because fractions are dropped. UAC counts as disabled when enablelua reads
            // 0, and restore points count as enabled only when RPSessionInterval is exactly 1. The
            // last four fields go through GetValue, so a failing COM or WMI probe leaves its
            // default instead of aborting the whole result.
            var result = new OperatingSystemInfoEx
            {
                CollectionTime = DateTimeOffset.UtcNow,
                InstanceId = "OperatingSystem",
                Info = new OperatingSystemInfo
                {
                    // native
                    EditionID = ReadStringValueFromRegistry(CurrentVersionKeyPath, "EditionID"),
                    CurrentMajorVersionNumber = ReadIntegerValueFromRegistry(CurrentVersionKeyPath, "CurrentMajorVersionNumber").ToString(),
                    CurrentMinorVersionNumber = ReadIntegerValueFromRegistry(CurrentVersionKeyPath, "CurrentMinorVersionNumber").ToString(),
                    CurrentBuildNumber = ReadStringValueFromRegistry(CurrentVersionKeyPath, "CurrentBuildNumber"),
                    BuildBranch = ReadStringValueFromRegistry(CurrentVersionKeyPath, "BuildBranch"),
                    UpdateBuildRevision = ReadIntegerValueFromRegistry(CurrentVersionKeyPath, "UBR").ToString(),
                    ReleaseId = ReadStringValueFromRegistry(CurrentVersionKeyPath, "ReleaseId"),
                    SystemDirectory = Environment.SystemDirectory,
                    WindowsDirectory = Environment.GetEnvironmentVariable("windir"),
                    ProductID = productIdPhysicalValue.ToString(),
                    Countrycode = RegionInfo.CurrentRegion.TwoLetterISORegionName,
                    CountryName = RegionInfo.CurrentRegion.EnglishName,
                    Platform = Environment.OSVersion.Platform.ToString(),

                    // Uses kilobytes, so must convert to gigabytes
                    MaximumOsMemoryInGigabytes = systemMemoryAsKiloBytes / 1024 / 1024,
                    IsUserAccessControlDisabled = ReadIntegerValueFromRegistry(UacRegistryPath, "enablelua") == 0,
                    IsSystemRestorePointEnabled = systemRestorePointInterval == 1,
                    UserLocale = (uint?)CultureInfo.CurrentCulture?.LCID,
                    UserLocaleName = CultureInfo.CurrentCulture.EnglishName,
                    KernelVersion = $"{Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor}",
                    KernelArchitecture = RuntimeInformation.OSArchitecture.ToString(),

                    OSDistribution = GetValue(() => GetOperatingSystemEdition(), nameof(OperatingSystemInfo.OSDistribution)),
                    ScreenSaverEnabled = GetValue(() => IsScreensaverActive(), nameof(OperatingSystemInfo.ScreenSaverEnabled)),
                    FileHistoryBackup = GetValue(() => IsFileHistoryBackUpEnabled(), nameof(OperatingSystemInfo.FileHistoryBackup)),
                    IsWindowsFirewallEnabled = GetValue(() => IsWindowsFirewallEnabled(), nameof(OperatingSystemInfo.IsWindowsFirewallEnabled)),
                }
            };

            // Built from the integer reads after their ToString calls, so two failed reads give
            // "0.0".
            result.Info.CurrentVersion = $"{result.Info.CurrentMajorVersionNumber}.{result.Info.CurrentMinorVersionNumber}";
            result.Info.Capability.Add(_operatingSystemCapabilities);
            // Must come before FillInByWMI, whose null-coalescing assignment would otherwise be
            // overwritten by this line.
            result.Info.OobeDate = ReadOobeEndTimeFromRegistry();

            // Both fill helpers catch their own exceptions, so a WMI or Task Scheduler failure
            // leaves those fields unset and the method still returns.
            FillInByWMI(result.Info);
            FillWindowsDefragmentationInfo(result.Info);
            // Only a major version of "10" triggers the lookup; the table's Windows 11 builds are
            // reached through this same check. The tuple is deconstructed straight into the two
            // result fields.
            if (result.Info.CurrentMajorVersionNumber == "10")
            {
                (result.Info.Codename, result.Info.MarketName) = GetCodeNameAndMarketName(result.Info.CurrentBuildNumber);
            }

            // Depends on FillInByWMI for Name, OSArchitecture and the first MUI language. For
            // example, it gives "Microsoft Windows 10 Pro[64-bit OS][System Locale en-US]". After
            // a WMI failure the null parts interpolate as empty, giving "[ OS][System Locale ]".
            result.Info.OSVersion = $"{result.Info.Name}[{result.Info.OSArchitecture} OS][System Locale {result.Info.MUILanguage.FirstOrDefault()}]";
            result.Info.GeoLocationId = GetGeoIdOfCurrentRegion();

            return result;
        }

        /// <summary>
        /// Reads the built-in ScheduledDefrag task through the Task Scheduler COM API and sets the
        /// enabled, scheduled, last-run and next-run fields. Every COM object acquired here is
        /// released in the finally block, whether or not a step throws. Any exception is logged
        /// with its message only, and the remaining fields stay as they were.
        /// </summary>
        private void FillWindowsDefragmentationInfo(OperatingSystemInfo operatingSystemInfo)
        {
            TaskScheduler.TaskScheduler ts = new TaskScheduler.TaskScheduler();

            ITaskFolder windowsTaskFolder = null;
            IRegisteredTask schedulerDefragDefTask = null;

            try
            {
                ts.Connect();
                if (ts.Connected)
                {
                    // Folder and task are kept in outer variables so the finally block can release
                    // whichever of them was obtained.
                    windowsTaskFolder = ts.GetFolder(@"Microsoft\Windows\Defrag");

                    if (windowsTaskFolder is not null)
                    {
                        
                        schedulerDefragDefTask = windowsTaskFolder.GetTask("ScheduledDefrag");

                        if (schedulerDefragDefTask is not null)
                        {
                            // A task not in the running state still counts as running when any
                            // process named "defrag" exists, covering a defrag started outside the
                            // scheduler.
                            var isTaskRunning = schedulerDefragDefTask.State == _TASK_STATE.TASK_STATE_RUNNING;
                            if (!isTaskRunning)
                            {
                                isTaskRunning = System.Diagnostics.Process.GetProcessesByName("defrag").Length > 0;
                            }
                            
                            operatingSystemInfo.IsWindowsDefragmentEnabled = schedulerDefragDefTask.Enabled;
                            // Scheduled means the next run time, taken to UTC, lies in the future;
                            // this is set whether or not a defrag is running.
                            operatingSystemInfo.IsWindowsDefragmentScheduled = schedulerDefragDefTask.NextRunTime.ToUniversalTime() > DateTime.UtcNow;

                            // While a defrag is running, the last and next times are left
                            // untouched, so they keep whatever values the info object already had.
                            if (!isTaskRunning)
                            {
                                // A LastTaskResult equal to ScheduledTaskHasNotRun gives a null
                                // last time, instead of whatever LastRunTime holds.
                                operatingSystemInfo.LastDefragmentTime = schedulerDefragDefTask.LastTaskResult == ScheduledTaskHasNotRun ? null : ConvertToTimestamp(schedulerDefragDefTask.LastRunTime);
                                // A next run time that is not in the future is stored as null
                                // rather than as a past Timestamp.
                                operatingSystemInfo.NextDefragmentTime = schedulerDefragDefTask.NextRunTime > DateTime.Now ? ConvertToTimestamp(schedulerDefragDefTask.NextRunTime) : null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Failure during the collection of Operating System information.").Debug($"{nameof(FillWindowsDefragmentationInfo)}: {e.Message}, skip to next.");
            }
            finally
            {
                // Released in reverse order of acquisition; ts is always non-null here because it
                // was created before the try.
                if (schedulerDefragDefTask != null)
                    Marshal.ReleaseComObject(schedulerDefragDefTask);
                if (windowsTaskFolder != null)
                    Marshal.ReleaseComObject(windowsTaskFolder);

                Marshal.ReleaseComObject(ts);
            }
        }

        /// <summary>
        /// Returns null for null input. Otherwise the time is converted to UTC first, because
        /// Timestamp.FromDateTime accepts only UTC values.
        /// </summary>
        private static Timestamp ConvertToTimestamp(DateTime? timeSource)
        {
            return timeSource == null ? null : Timestamp.FromDateTime(timeSource.Value.ToUniversalTime());
        }

        /// <summary>
        /// Returns the current firewall profile's enabled flag, or null when any link in the chain
        /// is null. An unregistered ProgID yields a null type, so CreateInstance throws; GetValue
        /// then turns that into null.
        /// </summary>
        private static bool? IsWindowsFirewallEnabled()
        {
            INetFwMgr fwMgr = Activator.CreateInstance(Type.GetTypeFromProgID(NetworkFirewallManagerProgID, false)) as INetFwMgr;
            return fwMgr?.LocalPolicy?.CurrentProfile?.FirewallEnabled;
        }

        /// <summary>
        /// Maps the numeric OperatingSystemSKU of the first Win32_OperatingSystem instance to a
        /// display name. Both unlisted values and "0" become "Undefined".
        /// </summary>
        private static string GetOperatingSystemEdition()
        {
            using var searcher = new ManagementObjectSearcher(@"ROOT\CIMV2", "SELECT OperatingSystemSKU FROM Win32_OperatingSystem");
            using var results = searcher.Get();
            var collection = results?.Cast<ManagementObject>().ToList();
            // An empty result makes FirstOrDefault return null, and the indexer then throws. There
            // is no catch here, so the exception reaches GetValue and OSDistribution becomes null.
            try
            {
                // https://docs.microsoft.com/en-us/windows/win32/cimwin32prov/win32-operatingsystem
                return collection.FirstOrDefault()["OperatingSystemSKU"].ToString() switch
                {
                    "0" => "Undefined",
                    "1" => "Ultimate Edition",
                    "2" => "Home Basic Edition",
                    "3" => "Home Premium Edition",
                    "4" => "Enterprise Edition",
                    "6" => "Business Edition",
                    "7" => "Windows Server Standard Edition (Desktop Experience installation)",
                    "8" => "Windows Server Datacenter Edition (Desktop Experience installation)",
                    "9" => "Small Business Server Edition",
                    "10" => "Enterprise Server Edition",
                    "11" => "Starter Edition",
                    "12" => "Datacenter Server Core Edition",
                    "13" => "Standard Server Core Edition",
                    "14" => "Enterprise Server Core Edition",
                    "17" => "Web Server Edition",
                    "19" => "Home Server Edition",
                    "20" => "Storage Express Server Edition",
                    "21" => "Windows Storage Server Standard Edition (Desktop Experience installation)",
                    "22" => "Windows Storage Server Workgroup Edition (Desktop Experience installation)",
                    "23" => "Storage Enterprise Server Edition",
                    "24" => "Server For Small Business Edition",
                    "25" => "Small Business Server Premium Edition",
                    "27" => "Windows Enterprise Edition",
                    "28" => "Windows Ultimate Edition",
                    "29" => "Windows Server Web Server Edition (Server Core installation)",
                    "36" => "Windows Server Standard Edition without Hyper-V",
                    "37" => "Windows Server Datacenter Edition without Hyper-V (full installation)",
                    "38" => "Windows Server Enterprise Edition without Hyper-V (full installation)",
                    "39" => "Windows Server Datacenter Edition without Hyper-V (Server Core installation)",
                    "40" => "Windows Server Standard Edition without Hyper-V (Server Core installation)",
                    "41" => "Windows Server Enterprise Edition without Hyper-V (Server Core installation)",
                    "42" => "Microsoft Hyper-V Server",
                    "43" => "Storage Server Express Edition (Server Core installation)",
                    "44" => "Storage Server Standard Edition (Server Core installation)",
                    "45" => "Storage Server Workgroup Edition (Server Core installation)",
                    "46" => "Storage Server Workgroup Edition (Server Core installation)",
                    "48" => "Windows Professional",
                    "50" => "Windows Server Essentials (Desktop Experience installation)",
                    "63" => "Small Business Server Premium (Server Core installation)",
                    "64" => "Windows Compute Cluster Server without Hyper-V",
                    "97" => "Windows RT",
                    "101" => "Windows Home",
                    "103" => "Windows Professional with Media Center",
                    "104" => "Windows Mobile",
                    "123" => "Windows IoT (Internet of Things) Core",
                    "143" => "Windows Server Datacenter Edition (Nano Server installation)",
                    "144" => "Windows Server Standard Edition (Nano Server installation)",
                    "147" => "Windows Server Datacenter Edition (Server Core installation)",
                    "148" => "Windows Server Standard Edition (Server Core installation)",
                    _ => "Undefined"
                };
            }
            finally
            {
                // Disposes each ManagementObject from the query even when the switch threw; the
                // searcher and collection are disposed by their using declarations.
                if (collection?.Any() == true)
                    foreach (var o in collection)
                        o?.Dispose();
            }
        }

        /// <summary>
        /// Null, rather than a default number, marks a region whose GeoId could not be read.
        /// </summary>
        private int? GetGeoIdOfCurrentRegion()
        {
            try
            {
                return RegionInfo.CurrentRegion.GeoId;
            }
            catch (Exception e)
            {
                _log.Error("Failure during the collection of Operating System information.").Debug(e, $"{nameof(GetGeoIdOfCurrentRegion)}: An exception occurred while accessing CurrentRegion.");
                return null;
            }
        }

        private static bool IsScreensaverActive()
        {
            using (var results = new SmarterWmiHelper(Win32DesktopWMIClass).Get())
            {
                if (results != null)
                {
                    var desktop = results.FirstOrDefault(x => x.GetPropertyValue("Name").ToString().Equals(Environment.UserDomainName + @"\" + Environment.UserName));
                    return desktop != null && desktop.GetValueOrDefault(ScreenSaverProperty, false);
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the File History configuration COM object by its class ID and reports "Enabled"
        /// only for the Enabled status; every other status gives "Disabled". If the object cannot
        /// be created or cast, the call throws and GetValue stores null, which is distinct from
        /// "Disabled".
        /// </summary>
        private static string IsFileHistoryBackUpEnabled()
        {
            var instanceOfFileHistoryClass = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("ED43BB3C-09E9-498a-9DF6-2177244C6DB4"))) as IFhConfigMgr;
            instanceOfFileHistoryClass.GetBackupStatus(out var backupStatus);
            return backupStatus != FHBackupStatus.Enabled ? "Disabled" : "Enabled";
        }

        /// <summary>
        /// One row of the build table; GetCodeNameAndMarketName returns its Codename and
        /// MarketName.
        /// </summary>
        private class WindowsEdition
        {
            public string Key
            {
                get; set;
            }

            public string BuildNumber
            {
                get; set;
            }

            public string Version
            {
                get; set;
            }

            public string Codename
            {
                get; set;
            }

            public string MarketName
            {
                get; set;
            }
        }
    }
}
