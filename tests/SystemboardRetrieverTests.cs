using StandIns;
using Xunit;

namespace Torritix.TechHub.Plugins.Tests;

public class SystemboardRetrieverTests
{
    /// <summary>
    /// The backslashes are doubled so the key name comes out with single backslashes once the JSON
    /// is parsed.
    /// </summary>
    private const string SecureBoot = @"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\SecureBoot\\State";

    private static Datatypes.SystemboardInfo Load(string registry, string ppid = "CNCMK0033A0012", string product = "0K6RC5")
    {
        Machine.LoadWmi("""
            "Win32_BaseBoard": [ { "Manufacturer": "Torritix Inc.", "Product": "0K6RC5", "Version": "A00",
              "SerialNumber": "/7QX4KT3/", "HostingBoard": true, "HotSwappable": false, "PoweredOn": true,
              "Removable": false, "Replaceable": true, "RequiresDaughterBoard": false } ]
            """, $$"""
            , "registry": { {{registry}} },
            "smbios": { "BaseboardPpid": "{{ppid}}", "BaseboardProductName": "{{product}}", "BaseboardVersion": "A00" }
            """);
        var board = new SystemboardRetriever(Machine.Log, new StandInPlatformServices()).GetAllSystemboardData();
        Assert.Equal("SystemBoard", board.InstanceId);
        return board.Data;
    }

    [Fact]
    public void GetAllSystemboardData_DescribesTheBoard()
    {
        var board = Load($$"""
            "{{SecureBoot}}": { "UEFISecureBootEnabled": 1 }
            """);

        Assert.Equal("UEFI", board.BootMode);
        Assert.True(board.IsUEFISecureBoot);
        Assert.Equal("Torritix Inc.", board.Manufacturer);
        Assert.Equal("0K6RC5", board.Name);
        Assert.Equal("A00", board.Version);
        Assert.Equal("/7QX4KT3/", board.SerialNumber);
        // Only the flags whose baseboard value is true are listed.
        Assert.Equal(new[] { "HostingBoard", "PoweredOn", "Replaceable" }, board.FeatureFlags);
        Assert.False(board.IsHotSwappable);
        // The EPPID is the first two PPID characters, CN, then the product 0K6RC5, the remaining
        // PPID characters CMK0033A0012, and the version A00.
        Assert.Equal("CN0K6RC5CMK0033A0012A00", board.BaseboardEPPID);
        Assert.Equal("CNCMK0033A0012", board.BaseboardPPID);
        Assert.Equal(new[] { "SystemBoard" }, board.Capability);
    }

    [Fact]
    public void GetAllSystemboardData_ReadsTheBootModeFromTheSecureBootKey()
    {
        var uefi = Load($$"""
            "{{SecureBoot}}": { "UEFISecureBootEnabled": 0 }
            """);
        Assert.Equal("UEFI", uefi.BootMode);
        Assert.False(uefi.IsUEFISecureBoot);

        // An empty registry has no SecureBoot State key, which is expected as Legacy; the key with
        // 0 or 1 gives UEFI.
        var legacy = Load("");
        Assert.Equal("Legacy", legacy.BootMode);
        Assert.False(legacy.IsUEFISecureBoot);
    }

    [Theory]
    [InlineData("CNCMK0033A001", "0K6RC5")]
    [InlineData("CNCMK0033A0012", "K6RC5")]
    public void GetAllSystemboardData_LeavesTheEppidOutWhenAPartHasAnotherLength(string ppid, string product)
    {
        var board = Load("", ppid, product);

        Assert.Null(board.BaseboardEPPID);
        Assert.Equal(ppid, board.BaseboardPPID);
    }

    [Fact]
    public void GetAllSystemboardData_WithoutABaseboardSetsNoBoardFields()
    {
        Machine.LoadWmi("");

        var board = new SystemboardRetriever(Machine.Log, new StandInPlatformServices()).GetAllSystemboardData();

        // With no baseboard the boot mode is expected empty, not Legacy, even though there is no
        // SecureBoot key either.
        Assert.Equal("", board.Data.BootMode);
        Assert.Empty(board.Data.Capability);
    }
}
