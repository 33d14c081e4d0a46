using System;
using StandIns;
using Xunit;

namespace Torritix.TechHub.Plugins.Tests;

public class BiosInfoRetrieverTests
{
    private const string Bios = """
        { "Manufacturer": "Torritix Inc.", "CurrentLanguage": "en|US|iso8859-1",
          "ReleaseDate": "20230115103000.000000+060", "BiosCharacteristics": { "uint16[]": [7, 11, 99] } }
        """;

    private static BiosInfoEx GetBiosInfo() => new BiosInfoRetriever(Machine.Log, new StandInPlatformServices()).GetBiosInfo();

    [Fact]
    public void GetBiosInfo_DescribesTheBiosFromWmiAndSmBios()
    {
        Machine.LoadWmi($"\"Win32_BIOS\": [ {Bios} ]",
            """, "smbios": { "BiosVersion": "1.4.2", "BiosRomSize": 16777216, "BiosAddressSegment": "F000" }""");

        var bios = GetBiosInfo();

        Assert.Equal("Bios", bios.ItemId.ToString());
        Assert.Equal("Torritix Inc.", bios.Info.Vendor);
        Assert.Equal("en|US|iso8859-1", bios.Info.CurrentLanguage);
        // The CIM time 10:30 with a +060 minute offset is 09:30 UTC.
        Assert.Equal(new DateTime(2023, 1, 15, 9, 30, 0, DateTimeKind.Utc), bios.Info.ReleaseDate.ToDateTime());
        Assert.Equal("1.4.2", bios.Info.BiosFullVersion);
        Assert.Equal(16.0, bios.Info.RomSizeInMegaBytes);
        Assert.Equal("0xF000", bios.Info.AddressSegment);
        Assert.Equal(new uint[] { 7, 11, 99 }, bios.Info.CharacteristicValues);
        // Only 7 and 11 get a description; 99 stays in the raw values but adds no text.
        Assert.Equal(new[] { "PCI is supported", "BIOS is Upgradeable (Flash)" }, bios.Info.Characteristics);
        Assert.Equal(new[] { "BIOS", "Firmware" }, bios.Info.Capability);
    }

    [Fact]
    public void GetBiosInfo_GivesNullUnlessThereIsExactlyOneBios()
    {
        Machine.LoadWmi($"\"Win32_BIOS\": [ {Bios}, {Bios} ]");
        Assert.Null(GetBiosInfo());

        // An empty class list makes the Win32_BIOS query throw in the stub, and the retriever is
        // still expected to answer null.
        Machine.LoadWmi("");
        Assert.Null(GetBiosInfo());
    }

    [Fact]
    public void GetBiosInfo_WithoutSmBiosLeavesItsValuesOut()
    {
        Machine.LoadWmi($"\"Win32_BIOS\": [ {Bios} ]");

        var info = GetBiosInfo().Info;

        Assert.Null(info.BiosFullVersion);
        Assert.Null(info.RomSizeInMegaBytes);
        Assert.Equal("0x", info.AddressSegment);
        Assert.Equal("Torritix Inc.", info.Vendor);
    }
}
