using System;
using StandIns;
using Xunit;

namespace Torritix.TechHub.Plugins.Tests;

public class SystemInformationBiosDataRetrieverTests
{
    private static SystemInformationBiosDataRetriever Load(string manufacturer, string assetTag = "IT-0045") =>
        LoadWith(manufacturer, $$"""
            , "smbios": { "BiosVersion": "1.4.2", "ChassisType": 10, "SystemProductName": "Latitude 7440",
              "BaseboardProductName": "0K6RC5", "BaseboardSerialNumber": "/7QX4KT3/", "BaseboardVersion": "A00",
              "BaseboardPpid": "CNCMK0033A0012", "AssetTag": "{{assetTag}}",
              "ManufactureDate": "2023-01-15", "FirstPowerOnDate": "2023-02-01" }
            """);

    private static SystemInformationBiosDataRetriever LoadWith(string manufacturer, string smBios)
    {
        Machine.LoadWmi($$"""
            "Win32_BIOS": [ { "SerialNumber": "7QX4KT3" } ], "Win32_ComputerSystem": [ { "Manufacturer": "{{manufacturer}}" } ]
            """, smBios);
        return new SystemInformationBiosDataRetriever(new StandInPlatformServices());
    }

    [Fact]
    public void Getters_GiveTheIdentityOfATorritixMachine()
    {
        var identity = Load("Torritix Inc.");

        // For this maker the service tag is the bare serial number.
        Assert.Equal("7QX4KT3", identity.GetSystemServiceTag());
        Assert.Equal("Torritix Inc.", identity.GetSystemManufacturer());
        Assert.Equal("1.4.2", identity.GetBiosVersion());
        Assert.Equal((sbyte)10, identity.GetChassisType());
        Assert.Equal("Latitude 7440", identity.GetSystemProductName());
        Assert.Equal("0K6RC5", identity.GetBaseboardProductName());
        Assert.Equal("/7QX4KT3/", identity.GetBaseboardSerialNumber());
        Assert.Equal("A00", identity.GetBaseboardVersion());
        Assert.Equal("CNCMK0033A0012", identity.GetBaseboardPpid());
        Assert.Equal("IT-0045", identity.GetAssetTag());
        Assert.Equal(new DateTime(2023, 1, 15), identity.GetManufactureDate());
        Assert.Equal(new DateTime(2023, 2, 1), identity.GetFirstPowerOnDate());
    }

    [Theory]
    [InlineData("HP Inc.", "HPQ-7QX4KT3")]
    [InlineData("Contoso", "MSC-7QX4KT3")]
    public void GetSystemServiceTag_PrefixesTheSerialWithTheMakersCode(string manufacturer, string serviceTag)
    {
        Assert.Equal(serviceTag, Load(manufacturer).GetSystemServiceTag());
    }

    [Fact]
    public void GetAssetTag_IsNullForATagOfSpacesOnly()
    {
        // A tag of three spaces counts as missing.
        Assert.Null(Load("Torritix Inc.", "   ").GetAssetTag());
    }

    [Fact]
    public void Getters_WithoutSmBiosGiveNullButStillTheServiceTag()
    {
        var identity = LoadWith("LENOVO", "");

        Assert.Null(identity.GetBiosVersion());
        Assert.Null(identity.GetChassisType());
        Assert.Null(identity.GetAssetTag());
        Assert.Null(identity.GetManufactureDate());
        // The service tag comes from WMI, so it survives without smbios; LENOVO is expected to
        // give LEN.
        Assert.Equal("LEN-7QX4KT3", identity.GetSystemServiceTag());
    }
}
