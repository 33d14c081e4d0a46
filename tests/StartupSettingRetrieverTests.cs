/*
 * Checks that the startup-command retriever reports each Win32_StartupCommand instance with its
 * name, command and location. A missing or blank name falls back to the location, and a missing
 * class gives an empty list rather than null.
 */
using System.Linq;
using Xunit;

namespace Torritix.TechHub.Plugins.Tests;

public class StartupSettingRetrieverTests
{
    [Fact]
    public void GetAllStartupSettingInfo_GivesEveryStartupCommand()
    {
        Machine.LoadWmi("""
            "Win32_StartupCommand": [
              { "Name": "OneDrive", "Command": "OneDrive.exe /background", "Location": "HKU\\Run" },
              { "Name": "OneDrive", "Command": "OneDrive.exe /update", "Location": "Startup" } ]
            """);

        var commands = new StartupSettingRetriever(Machine.Log).GetAllStartupSettingInfo().ToList();

        // The item id appends the instance's position, so two commands both named OneDrive stay
        // distinct.
        Assert.Equal(new[] { "Startup_OneDrive0", "Startup_OneDrive1" }, commands.Select(c => c.ItemId.ToString()));
        Assert.Equal("OneDrive", commands[0].Data.Name);
        Assert.Equal("OneDrive.exe /background", commands[0].Data.Command);
        Assert.Equal(@"HKU\Run", commands[0].Data.Location);
        Assert.Equal(new[] { "Software", "Security", "OperatingSystem" }, commands[1].Data.Capability);
    }

    [Fact]
    public void GetAllStartupSettingInfo_NamesANamelessCommandAfterItsLocation()
    {
        Machine.LoadWmi("""
            "Win32_StartupCommand": [
              { "Command": "sync.exe", "Location": "Startup" },
              { "Name": " ", "Command": "clean.exe", "Location": "HKLM\\Run" } ]
            """);

        var commands = new StartupSettingRetriever(Machine.Log).GetAllStartupSettingInfo().ToList();

        // With no name the id uses the command instead. A name of one space is kept in the id as
        // it stands, though the display name still falls back to Startup_ plus the location.
        Assert.Equal(new[] { "Startup_sync.exe0", "Startup_ 1" }, commands.Select(c => c.ItemId.ToString()));
        Assert.Equal(new[] { "Startup_Startup", @"Startup_HKLM\Run" }, commands.Select(c => c.Data.Name));
    }

    [Fact]
    public void GetAllStartupSettingInfo_GivesNoCommandsWhenTheQueryFails()
    {
        Machine.LoadWmi("");

        Assert.Empty(new StartupSettingRetriever(Machine.Log).GetAllStartupSettingInfo());
    }
}
