// The real Windows declarations of the Task Scheduler 2.0 COM classes (taskschd.dll), the Windows Firewall
// COM interfaces (hnetcfg.dll) and GetPhysicallyInstalledSystemMemory (kernel32.dll), in the shapes of their
// interop assemblies, so that they bind on Windows. Nothing stands in for them here: on Linux they throw.
using System;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    public enum _TASK_STATE
    {
        TASK_STATE_UNKNOWN = 0,
        TASK_STATE_DISABLED = 1,
        TASK_STATE_QUEUED = 2,
        TASK_STATE_READY = 3,
        TASK_STATE_RUNNING = 4
    }

    /// <summary>The Task Scheduler coclass; created with new, it is an ITaskService.</summary>
    [ComImport, Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85"), CoClass(typeof(TaskSchedulerClass))]
    public interface TaskScheduler : ITaskService
    {
    }

    [ComImport, Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD"), ClassInterface(ClassInterfaceType.None)]
    public class TaskSchedulerClass
    {
    }

    [ComImport, Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITaskService
    {
        ITaskFolder GetFolder([MarshalAs(UnmanagedType.BStr)] string path);

        [return: MarshalAs(UnmanagedType.Interface)]
        object GetRunningTasks(int flags);

        [return: MarshalAs(UnmanagedType.Interface)]
        object NewTask(uint flags);

        void Connect([Optional, MarshalAs(UnmanagedType.Struct)] object serverName,
            [Optional, MarshalAs(UnmanagedType.Struct)] object user,
            [Optional, MarshalAs(UnmanagedType.Struct)] object domain,
            [Optional, MarshalAs(UnmanagedType.Struct)] object password);

        bool Connected { [return: MarshalAs(UnmanagedType.VariantBool)] get; }
    }

    /// <summary>
    /// Only the first members of the Windows ITaskFolder are declared; the Windows interface goes
    /// on with GetTasks, DeleteTask, RegisterTask and more. Early-bound calls on a dual interface
    /// go by vtable slot, so the declared members must keep the Windows order.
    /// </summary>
    [ComImport, Guid("8CFAC062-A080-4C15-9A88-AA7C2AF80DFC"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITaskFolder
    {
        string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }

        string Path { [return: MarshalAs(UnmanagedType.BStr)] get; }

        ITaskFolder GetFolder([MarshalAs(UnmanagedType.BStr)] string path);

        [return: MarshalAs(UnmanagedType.Interface)]
        object GetFolders(int flags);

        ITaskFolder CreateFolder([MarshalAs(UnmanagedType.BStr)] string subFolderName,
            [Optional, MarshalAs(UnmanagedType.Struct)] object sddl);

        void DeleteFolder([MarshalAs(UnmanagedType.BStr)] string subFolderName, int flags);

        IRegisteredTask GetTask([MarshalAs(UnmanagedType.BStr)] string path);
    }

    [ComImport, Guid("9C86F320-DEE3-4DD1-B972-A303F26B061E"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRegisteredTask
    {
        string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }

        string Path { [return: MarshalAs(UnmanagedType.BStr)] get; }

        _TASK_STATE State { get; }

        bool Enabled { [return: MarshalAs(UnmanagedType.VariantBool)] get; [param: MarshalAs(UnmanagedType.VariantBool)] set; }

        [return: MarshalAs(UnmanagedType.Interface)]
        object Run([MarshalAs(UnmanagedType.Struct)] object parameters);

        [return: MarshalAs(UnmanagedType.Interface)]
        object RunEx([MarshalAs(UnmanagedType.Struct)] object parameters, int flags, int sessionId,
            [MarshalAs(UnmanagedType.BStr)] string user);

        [return: MarshalAs(UnmanagedType.Interface)]
        object GetInstances(int flags);

        DateTime LastRunTime { get; }

        int LastTaskResult { get; }

        int NumberOfMissedRuns { get; }

        DateTime NextRunTime { get; }
    }
}

namespace NetFwTypeLib
{
    /// <summary>
    /// Only LocalPolicy is declared here; the Windows INetFwMgr follows it with CurrentProfileType,
    /// RestoreDefaults, IsPortAllowed and IsIcmpTypeAllowed.
    /// </summary>
    [ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    [ComImport, Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    [ComImport, Guid("174A0DDA-E9F9-449D-993B-21AB667CA456"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwProfile
    {
        int Type { get; }

        bool FirewallEnabled { [return: MarshalAs(UnmanagedType.VariantBool)] get; }
    }
}

namespace PInvoke
{
    public static class Kernel32
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetPhysicallyInstalledSystemMemory(out ulong totalMemoryInKilobytes);
    }
}
