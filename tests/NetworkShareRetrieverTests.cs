using System.Linq;
using Xunit;

namespace Torritix.TechHub.Plugins.Tests;

public class NetworkShareRetrieverTests
{
    [Fact]
    public void GetAllNetworkShareInfo_GivesEveryShare()
    {
        Machine.Load("""
            { "shares": [
              { "Name": "C$", "Type": 2147483648, "Remark": "Default share", "CurrentUses": 0, "Path": "C:\\" },
              { "Name": "IPC$", "Type": 2147483651, "Remark": "Remote IPC", "CurrentUses": 2, "Path": "" },
              { "Name": "Projects", "Type": 0, "Remark": "Team projects", "CurrentUses": 3, "Path": "D:\\Projects" } ] }
            """);

        var shares = new NetworkShareRetriever(Machine.Log).GetAllNetworkShareInfo().ToList();

        // Item ids drop the trailing dollar sign of the share name.
        Assert.Equal(new[] { "NetworkShare_C", "NetworkShare_IPC", "NetworkShare_Projects" }, shares.Select(s => s.ItemId.ToString()));
        Assert.Equal(new[] { "C$", "IPC$", "Projects" }, shares.Select(s => s.Data.Name));
        Assert.Equal(new[] { @"C:\", "", @"D:\Projects" }, shares.Select(s => s.Data.Path));
        Assert.Equal(new[] { "Default share", "Remote IPC", "Team projects" }, shares.Select(s => s.Data.Description));
        Assert.Equal(new uint[] { 0, 2, 3 }, shares.Select(s => s.Data.ActiveConnections));
        // 2147483648 and 2147483651 both have the top bit of the 32-bit type set; those two shares
        // are expected to be administrative, while type 0 is not.
        Assert.Equal(new[] { true, true, false }, shares.Select(s => s.Data.IsAdministrative));
        Assert.Equal(new[] { "NetworkShare", "Security", "Software" }, shares[2].Data.Capability);
    }
}
