/*
 * Checks that the paging-file retriever gives one row per Win32_PageFileUsage instance followed by
 * a total row, and null when that class is missing.
 */
using System.Linq;
using Xunit;

namespace Torritix.TechHub.Plugins.Tests;

public class PagingFileRetrieverTests
{
    [Fact]
    public void GetPagingFileInformation_GivesARowPerFileThenTheSummary()
    {
        Machine.LoadWmi("""
            "Win32_PageFileUsage": [
              { "Name": "C:\\pagefile.sys", "CurrentUsage": { "uint32": 512 }, "AllocatedBaseSize": { "uint32": 4096 } },
              { "Name": "D:\\pagefile.sys", "CurrentUsage": { "uint32": 1536 }, "AllocatedBaseSize": { "uint32": 2048 } } ]
            """);

        var rows = new PagingFileRetriever(Machine.Log).GetPagingFileInformation();

        Assert.Equal(new[] { @"PageFile_C:\pagefile.sys", @"PageFile_D:\pagefile.sys", "PageFile_Total" },
            rows.Select(r => r.ItemId.ToString()));
        // 512 of 4096 MB in use is 12.5 percent; the second file, 1536 of 2048, is 75.
        Assert.Equal(12.5f, rows[0].Data.UsagePercentage);
        Assert.Equal(4096u, rows[0].Data.AllocatedBaseSizeInMegabytes);
        Assert.Equal(@"C:\pagefile.sys", rows[0].Data.Location);
        Assert.Equal(75f, rows[1].Data.UsagePercentage);
        Assert.Equal(6144u, rows[2].Data.AllocatedBaseSizeInMegabytes);
        // The total sums the sizes, 4096 + 2048 = 6144, and the usages, 512 + 1536 = 2048, so its
        // percentage is about 33.3, not the mean of the two files.
        Assert.Equal(100f * 2048 / 6144, rows[2].Data.UsagePercentage);
        Assert.Equal("PageFile_Total", rows[2].Data.Description);
        Assert.Null(rows[2].Data.Location);
    }

    [Fact]
    public void GetPagingFileInformation_GivesNullWhenTheQueryFails()
    {
        Machine.LoadWmi("");

        Assert.Null(new PagingFileRetriever(Machine.Log).GetPagingFileInformation());
    }
}
