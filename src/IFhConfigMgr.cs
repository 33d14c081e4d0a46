using System.Runtime.InteropServices;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// FH_BACKUP_STATUS of fhcfg.h: whether File History backups are enabled.
/// </summary>
public enum FHBackupStatus
{
    Disabled = 0,
    DisabledByGp = 1,
    Enabled = 2,
    Rehydrating = 3,
}

/// <summary>
/// The File History configuration manager (coclass FhConfigMgr, ED43BB3C-09E9-498a-9DF6-2177244C6DB4),
/// declared in its vtable order up to GetBackupStatus.
/// </summary>
[ComImport]
[Guid("6A5FEA5B-BF8F-4EE5-B8C3-44D8A0D7331C")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IFhConfigMgr
{
    void LoadConfiguration();

    void CreateDefaultConfiguration([MarshalAs(UnmanagedType.Bool)] bool overwriteIfExists);

    void SaveConfiguration();

    void AddRemoveExcludeRule([MarshalAs(UnmanagedType.Bool)] bool add, int category, [MarshalAs(UnmanagedType.BStr)] string item);

    void GetIncludeExcludeRules([MarshalAs(UnmanagedType.Bool)] bool include, int category, [MarshalAs(UnmanagedType.IUnknown)] out object iterator);

    void GetLocalPolicy(int localPolicyType, out ulong policyValue);

    void SetLocalPolicy(int localPolicyType, ulong policyValue);

    void GetBackupStatus(out FHBackupStatus backupStatus);
}
