// The host's part: loads the stand-in machine file, creates every retriever with the console logger and the
// stand-in platform services, as a host would, calls each job once and prints what it returns.
using System;
using System.Collections;
using Google.Protobuf;
using StandIns;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <machine.json>");
    return 1;
}

StandInMachine.Load(args[0]);
var log = new ConsoleDtpLog();
var cps = new StandInPlatformServices();

Run("BIOS", () => new BiosInfoRetriever(log, cps).GetBiosInfo());
Run("Network shares", () => new NetworkShareRetriever(log).GetAllNetworkShareInfo());
Run("Operating system", () => new OperatingSystemInfoRetriever(log).GetOperatingSystemInfo());
Run("Paging files", () => new PagingFileRetriever(log).GetPagingFileInformation());
Run("Standby/hibernate", () => new StandbyHibernateInfoRetriever(log).GetStandbyHibernateInfo());
Run("Startup commands", () => new StartupSettingRetriever(log).GetAllStartupSettingInfo());
Run("System identity", () => new SystemInformationBiosDataRetriever(cps));
Run("System board", () => new SystemboardRetriever(log, cps).GetAllSystemboardData());
return 0;

static void Run(string job, Func<object> call)
{
    Console.WriteLine($"== {job}");
    try
    {
        Print(call());
    }
    catch (Exception e)
    {
        Console.WriteLine($"failed: {e.GetType().Name}: {e.Message}");
    }
}

// A list item by item; a wrapper as its id, collection time and message as protobuf's JSON; the system identity
// retriever as the value of each getter.
static void Print(object result)
{
    switch (result)
    {
        case null:
            Console.WriteLine("null");
            break;
        case IEnumerable items:
            foreach (var item in items)
            {
                Print(item);
            }
            break;
        case SystemInformationBiosDataRetriever identity:
            foreach (var getter in typeof(ISystemInformationBiosDataRetriever).GetMethods())
            {
                Console.WriteLine($"{getter.Name[3..]}: {getter.Invoke(identity, null) ?? "null"}");
            }
            break;
        default:
            var type = result.GetType();
            var id = (type.GetProperty("ItemId") ?? type.GetProperty("InstanceId")).GetValue(result);
            var message = (IMessage)(type.GetProperty("Info") ?? type.GetProperty("Data")).GetValue(result);
            Console.WriteLine($"{id} @ {type.GetProperty("CollectionTime").GetValue(result):u}");
            Console.WriteLine(message is null ? "null" : JsonFormatter.Default.Format(message));
            break;
    }
}
