/*
 * Collects Windows power capabilities, display and system sleep timeouts, and the active power
 * plan name into one StandbyHibernateInfoEx snapshot stamped with the UTC collection time.
 * GetStandbyHibernateInfo maps GetPwrCapabilities flags onto the info fields, then takes both
 * timeout strings from GetSystemDisplaySleepData, which reads the AC and DC power policies and
 * keeps the one matching the current power source. The active scheme GUID comes from
 * PowerGetActiveScheme, and its friendly name from a size-then-read pair of PowerReadFriendlyName
 * calls. A failed step leaves its fields at their defaults while the later steps still run.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Torritix.Common;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using static Torritix.TechHub.Plugins.PInvoke.PowerProfile;

namespace Torritix.TechHub.Plugins;

public class StandbyHibernateInfoRetriever(IDtpLog log) : DebugExProperty(log), IStandbyHibernateInfoRetriever
{
    /// <summary>
    /// Timeouts equal to this value (2147483647, stored as uint) or zero are shown as "Never"
    /// rather than as a minute count.
    /// </summary>
    private const uint MaxTimeReferenceValue = int.MaxValue;

    private readonly IDtpLog _log = log;

    public StandbyHibernateInfoEx GetStandbyHibernateInfo()
    {
        // Initialize the default data
        StandbyHibernateInfoEx ret = new()
        {
            CollectionTime = DateTimeOffset.UtcNow,
            InstanceId = ApplicationCapabilities.StandbyHibernate,
        };
        // Declared outside the try block so the GUID buffer can be released after the block,
        // whether the scheme lookup succeeded, failed or threw.
        IntPtr schemeGuidPtr = IntPtr.Zero;
        // Starts with its default capacity; the first PowerReadFriendlyName call passes it with a
        // size of zero only to learn the required size.
        StringBuilder activeSchemeName = new();
        // This default instance is kept if the capability call fails, so the sleep times and power
        // plan are still filled in, but Name, Description and Capability stay unset.
        Datatypes.StandbyHibernateInfo standbyHibernateInfoData = new();

        // Get the capabilities
        if (!GetPwrCapabilities(out SystemPowerCapablities capabilities))
        {
            _log.Error("Failure during the collection of Operating System information.")
                .Debug("GetStandbyHibernateInfo: Failed to get the Power Capabilities from GetPwrCapabilities");
        }
        else
        {
            standbyHibernateInfoData = new Datatypes.StandbyHibernateInfo
            {
                HibernateAllowed = capabilities.SystemS4,
                HibernateFilePresent = capabilities.HiberFilePresent,
                APMBIOSPresent = capabilities.ApmPresent,
                VideoDimmingSupported = capabilities.VideoDimPresent,
                ThermalZonesSupported = capabilities.ThermalControl,
                ProcessorThrottlingSupported = capabilities.ProcessorThrottle,
                UPSPresent = capabilities.UpsPresent,
                ShutdownAllowed = capabilities.SystemS5,
                ModernStandbyAllowed = capabilities.AoAc,
                StandbyAllowed = !capabilities.AoAc && capabilities.SleepButtonPresent,
                SleepButtonPresent = capabilities.SleepButtonPresent,
                SleepStateS0 = capabilities.AoAc,
                SleepStateS1 = capabilities.SystemS1,
                SleepStateS2 = capabilities.SystemS2,
                SleepStateS3 = capabilities.SystemS3,
                SleepStateS4 = capabilities.SystemS4,
                SleepStateS5 = capabilities.SystemS5,
                PowerButtonPresent = capabilities.PowerButtonPresent,
                WakeupAllowed = capabilities.FullWake,
                Capability = { ApplicationCapabilities.StandbyHibernate },
                Name = "Standby/Hibernate",
                Description = "Gets the details of the  Standby/Hibernate"
            };
        }

        // Get the display and system sleep time from the system power policy
        (standbyHibernateInfoData.DisplaySleepTime, standbyHibernateInfoData.SystemSleepTime) = GetSystemDisplaySleepData();

        // Get the power scheme and friendly name
        try
        {
            uint schemeSize = 0;

            // Only on success does schemeGuidPtr point to an allocated GUID that the friendly-name
            // calls can read.
            if (PowerGetActiveScheme(IntPtr.Zero, ref schemeGuidPtr) != ErrorSuccess)
            {
                _log.Error("Failure during the collection of Operating System information.")
                    .Debug("GetStandbyHibernateInfo: Failed to get the Power Active Scheme");
            }
            else
            {
                // Call the PowerReadFriendlyName function to get the size of the friendly name
                uint hr = PowerReadFriendlyName(IntPtr.Zero, schemeGuidPtr, IntPtr.Zero, IntPtr.Zero, activeSchemeName, ref schemeSize);
                // Any other result of the sizing call, success included, skips the read, and
                // PowerPlan is left unset without a log entry.
                if (hr == ErrorInsufficientBuffer)
                {
                    // Increase the buffer size and call PowerReadFriendlyName again to get the friendly name
                    activeSchemeName.Capacity = (int)schemeSize;
                    // The second call reuses the size written back by the first call.
                    if (PowerReadFriendlyName(IntPtr.Zero, schemeGuidPtr, IntPtr.Zero, IntPtr.Zero, activeSchemeName, ref schemeSize) !=
                        ErrorSuccess)
                    {
                        _log.Error("Failure during the collection of Operating System information.")
                            .Debug("GetStandbyHibernateInfo: Failed to get the Power Friendly Name");
                    }
                    else
                    {
                        standbyHibernateInfoData.PowerPlan = activeSchemeName.ToString();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Operating System information.")
                .Debug(ex, "GetStandbyHibernateInfo: Failed to get the Power Scheme and Friendly Name");
        }

        // PowerGetActiveScheme allocates the GUID, which is released with LocalFree (what FreeHGlobal calls on
        // Windows); a zero pointer is ignored.
        Marshal.FreeHGlobal(schemeGuidPtr);

        // Info is assigned in every path that reaches here, even when all collection steps failed.
        ret.Info = standbyHibernateInfoData;
        return ret;
    }

    /// <summary>
    /// Returns (display text, system text); each is a minute count such as "10 Minutes", "Never",
    /// or empty when a policy read fails, an exception occurs or the power source is neither AC nor
    /// DC.
    /// </summary>
    private Tuple<string, string> GetSystemDisplaySleepData()
    {
        string displayTimeInText = string.Empty;
        string systemTimeInText = string.Empty;

        try
        {
            // Calls CallNtPowerInformation to retrieve battery power policy information
            if (CallNtPowerInformation(1, IntPtr.Zero, 0, out SystemPowerPolicy systemPowerPolicyBattery,
                    Marshal.SizeOf(typeof(SystemPowerPolicy))) != 0)
            {
                _log.Error("Failure during the collection of Operating System information.")
                    .Debug("GetSystemDisplaySleepData: Failed to get the systemPowerPolicyBattery from CallNtPowerInformation");
                // Returns at once because the choice between AC and DC needs both policies to have
                // been read.
                return Tuple.Create(string.Empty, string.Empty);
            }

            // Calls CallNtPowerInformation to retrieve charger Information
            if (CallNtPowerInformation(0, IntPtr.Zero, 0, out SystemPowerPolicy systemPowerPolicyCharger,
                    Marshal.SizeOf(typeof(SystemPowerPolicy))) != 0)
            {
                _log.Error("Failure during the collection of Operating System information.")
                    .Debug("GetSystemDisplaySleepData: Failed to get the systemPowerPolicyCharger from CallNtPowerInformation");
                return Tuple.Create(string.Empty, string.Empty);
            }

            // The current power source picks which policy's timeouts are reported; the other
            // policy is read but unused.
            if (PowerStatusHelper.GetCurrentPowerStatus() == PowerStatus.AC)
            {
                displayTimeInText = (systemPowerPolicyCharger.VideoTimeout / MinutesToSeconds) + " Minutes";
                systemTimeInText = (systemPowerPolicyCharger.IdleTimeout / MinutesToSeconds) + " Minutes";
                // For example, a VideoTimeout of 0 first yields "0 Minutes" and is then replaced
                // by "Never".
                if (systemPowerPolicyCharger.VideoTimeout == 0 || systemPowerPolicyCharger.VideoTimeout == MaxTimeReferenceValue)
                {
                    displayTimeInText = "Never";
                }

                if (systemPowerPolicyCharger.IdleTimeout == 0 || systemPowerPolicyCharger.IdleTimeout == MaxTimeReferenceValue)
                {
                    systemTimeInText = "Never";
                }
            }
            else if (PowerStatusHelper.GetCurrentPowerStatus() == PowerStatus.DC)
            {
                displayTimeInText = (systemPowerPolicyBattery.VideoTimeout / MinutesToSeconds) + " Minutes";
                systemTimeInText = (systemPowerPolicyBattery.IdleTimeout / MinutesToSeconds) + " Minutes";
                if (systemPowerPolicyBattery.VideoTimeout == 0 || systemPowerPolicyBattery.VideoTimeout == MaxTimeReferenceValue)
                {
                    displayTimeInText = "Never";
                }

                if (systemPowerPolicyBattery.IdleTimeout == 0 || systemPowerPolicyBattery.IdleTimeout == MaxTimeReferenceValue)
                {
                    systemTimeInText = "Never";
                }
            }

            return Tuple.Create(displayTimeInText, systemTimeInText);
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Operating System information.")
                .Debug(ex, "GetSystemDisplaySleepData: An exception occurred while getting System and Display Sleep Time Data");
        }

        // Reached only after an exception, so both strings are empty.
        return Tuple.Create(string.Empty, string.Empty);
    }
}
