using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Torritix.TechHub.Plugins.PInvoke;

/// <summary>
///     The power management functions of powrprof.dll, with their structures in the Windows layout.
/// </summary>
public static class PowerProfile
{
    public const uint ErrorSuccess = 0;

    /// <summary>
    ///     ERROR_MORE_DATA: what PowerReadFriendlyName returns when the buffer is too small for the name.
    /// </summary>
    public const uint ErrorInsufficientBuffer = 234;

    public const uint MinutesToSeconds = 60;

    /// <summary>
    ///     BATTERY_REPORTING_SCALE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BatteryReportingScale
    {
        public uint Granularity;
        public uint Capacity;
    }

    /// <summary>
    ///     SYSTEM_POWER_CAPABILITIES.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SystemPowerCapablities
    {
        [MarshalAs(UnmanagedType.U1)] public bool PowerButtonPresent;
        [MarshalAs(UnmanagedType.U1)] public bool SleepButtonPresent;
        [MarshalAs(UnmanagedType.U1)] public bool LidPresent;
        [MarshalAs(UnmanagedType.U1)] public bool SystemS1;
        [MarshalAs(UnmanagedType.U1)] public bool SystemS2;
        [MarshalAs(UnmanagedType.U1)] public bool SystemS3;
        [MarshalAs(UnmanagedType.U1)] public bool SystemS4;
        [MarshalAs(UnmanagedType.U1)] public bool SystemS5;
        [MarshalAs(UnmanagedType.U1)] public bool HiberFilePresent;
        [MarshalAs(UnmanagedType.U1)] public bool FullWake;
        [MarshalAs(UnmanagedType.U1)] public bool VideoDimPresent;
        [MarshalAs(UnmanagedType.U1)] public bool ApmPresent;
        [MarshalAs(UnmanagedType.U1)] public bool UpsPresent;
        [MarshalAs(UnmanagedType.U1)] public bool ThermalControl;
        [MarshalAs(UnmanagedType.U1)] public bool ProcessorThrottle;
        public byte ProcessorMinThrottle;
        public byte ProcessorMaxThrottle;
        [MarshalAs(UnmanagedType.U1)] public bool FastSystemS4;
        [MarshalAs(UnmanagedType.U1)] public bool Hiberboot;
        [MarshalAs(UnmanagedType.U1)] public bool WakeAlarmPresent;
        [MarshalAs(UnmanagedType.U1)] public bool AoAc;
        [MarshalAs(UnmanagedType.U1)] public bool DiskSpinDown;
        public byte HiberFileType;
        [MarshalAs(UnmanagedType.U1)] public bool AoAcConnectivitySupported;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] Spare3;
        [MarshalAs(UnmanagedType.U1)] public bool SystemBatteriesPresent;
        [MarshalAs(UnmanagedType.U1)] public bool BatteriesAreShortTerm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public BatteryReportingScale[] BatteryScale;
        public int AcOnLineWake;
        public int SoftLidWake;
        public int RtcWake;
        public int MinDeviceWakeState;
        public int DefaultLowLatencyWake;
    }

    /// <summary>
    ///     POWER_ACTION_POLICY.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PowerActionPolicy
    {
        public int Action;
        public uint Flags;
        public uint EventCode;
    }

    /// <summary>
    ///     SYSTEM_POWER_LEVEL.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SystemPowerLevel
    {
        public byte Enable;
        public byte Spare0;
        public byte Spare1;
        public byte Spare2;
        public uint BatteryLevel;
        public PowerActionPolicy PowerPolicy;
        public int MinSystemState;
    }

    /// <summary>
    ///     SYSTEM_POWER_POLICY. Timeouts are in seconds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SystemPowerPolicy
    {
        public uint Revision;
        public PowerActionPolicy PowerButton;
        public PowerActionPolicy SleepButton;
        public PowerActionPolicy LidClose;
        public int LidOpenWake;
        public uint Reserved;
        public PowerActionPolicy Idle;
        public uint IdleTimeout;
        public byte IdleSensitivity;
        public byte DynamicThrottle;
        public byte Spare20;
        public byte Spare21;
        public int MinSleep;
        public int MaxSleep;
        public int ReducedLatencySleep;
        public uint WinLogonFlags;
        public uint Spare3;
        public uint DozeS4Timeout;
        public uint BroadcastCapacityResolution;
        public SystemPowerLevel DischargePolicy0;
        public SystemPowerLevel DischargePolicy1;
        public SystemPowerLevel DischargePolicy2;
        public SystemPowerLevel DischargePolicy3;
        public uint VideoTimeout;
        public byte VideoDimDisplay;
        public uint VideoReserved0;
        public uint VideoReserved1;
        public uint VideoReserved2;
        public uint SpindownTimeout;
        public byte OptimizeForPower;
        public byte FanThrottleTolerance;
        public byte ForcedThrottle;
        public byte MinThrottle;
        public PowerActionPolicy OverThrottled;
    }

    /// <summary>
    ///     Retrieves the system power capabilities.
    /// </summary>
    [DllImport("powrprof.dll")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool GetPwrCapabilities(out SystemPowerCapablities lpSystemPowerCapabilities);

    /// <summary>
    ///     Reads power information; level 0 is the AC system power policy and level 1 the DC one.
    /// </summary>
    [DllImport("powrprof.dll")]
    public static extern uint CallNtPowerInformation(int informationLevel, IntPtr inputBuffer, int inputBufferLength,
        out SystemPowerPolicy outputBuffer, int outputBufferLength);

    /// <summary>
    ///     Retrieves a pointer to the GUID of the active power scheme.
    /// </summary>
    [DllImport("powrprof.dll")]
    public static extern uint PowerGetActiveScheme(IntPtr userRootPowerKey, ref IntPtr activePolicyGuid);

    /// <summary>
    ///     Reads the friendly name of a power scheme, subgroup or setting. The size is in bytes.
    /// </summary>
    [DllImport("powrprof.dll", CharSet = CharSet.Unicode)]
    public static extern uint PowerReadFriendlyName(IntPtr rootPowerKey, IntPtr schemeGuid,
        IntPtr subGroupOfPowerSettingsGuid, IntPtr powerSettingGuid, StringBuilder buffer, ref uint bufferSize);
}
