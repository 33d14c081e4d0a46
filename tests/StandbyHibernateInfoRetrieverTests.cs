using Xunit;

namespace Torritix.TechHub.Plugins.Tests;

public class StandbyHibernateInfoRetrieverTests
{
    private static Datatypes.StandbyHibernateInfo Load(string status, string capabilities)
    {
        Machine.Load($$"""
            { "power": { "Status": "{{status}}", {{capabilities}}
              "Ac": { "VideoTimeout": 630, "IdleTimeout": 0 }, "Dc": { "VideoTimeout": 300, "IdleTimeout": 2147483647 },
              "Scheme": "Balanced" } }
            """);
        var result = new StandbyHibernateInfoRetriever(Machine.Log).GetStandbyHibernateInfo();
        Assert.Equal("StandbyHibernate", result.InstanceId);
        return result.Info;
    }

    [Fact]
    public void GetStandbyHibernateInfo_GivesTheCapabilitiesSleepTimesAndPlan()
    {
        var info = Load("AC", """
            "Capabilities": ["PowerButtonPresent", "SleepButtonPresent", "SystemS3", "SystemS4", "SystemS5",
                             "HiberFilePresent", "FullWake", "UpsPresent"],
            """);

        Assert.True(info.StandbyAllowed);
        Assert.False(info.ModernStandbyAllowed);
        Assert.False(info.SleepStateS0);
        Assert.True(info.SleepStateS3);
        Assert.True(info.HibernateAllowed);
        Assert.True(info.HibernateFilePresent);
        Assert.True(info.ShutdownAllowed);
        Assert.True(info.WakeupAllowed);
        Assert.True(info.UPSPresent);
        Assert.True(info.PowerButtonPresent);
        Assert.False(info.SleepStateS1);
        Assert.False(info.APMBIOSPresent);
        Assert.Equal(new[] { "StandbyHibernate" }, info.Capability);
        Assert.Equal("10 Minutes", info.DisplaySleepTime);
        Assert.Equal("Never", info.SystemSleepTime);
        Assert.Equal("Balanced", info.PowerPlan);
    }

    [Fact]
    public void GetStandbyHibernateInfo_OnBatteryGivesTheDcPolicy()
    {
        var info = Load("DC", "");

        Assert.Equal("5 Minutes", info.DisplaySleepTime);
        Assert.Equal("Never", info.SystemSleepTime);
    }

    [Fact]
    public void GetStandbyHibernateInfo_WithModernStandbyReportsS0AndNoStandby()
    {
        var info = Load("AC", """ "Capabilities": ["SleepButtonPresent", "AoAc"], """);

        Assert.True(info.ModernStandbyAllowed);
        Assert.True(info.SleepStateS0);
        // AoAc alone reports modern standby and S0, and standby stays false even with a sleep
        // button present.
        Assert.False(info.StandbyAllowed);
    }

    [Fact]
    public void GetStandbyHibernateInfo_WithoutCapabilitiesStillGivesSleepTimesAndPlan()
    {
        var info = Load("AC", "");

        Assert.False(info.HibernateAllowed);
        Assert.Empty(info.Capability);
        Assert.Equal("10 Minutes", info.DisplaySleepTime);
        Assert.Equal("Never", info.SystemSleepTime);
        Assert.Equal("Balanced", info.PowerPlan);
    }
}
