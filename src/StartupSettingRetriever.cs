using System;
using System.Collections.Generic;
using System.Management;
using Torritix.Common;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Pairs one startup command's data with its item id and collection time.
/// </summary>
public class StartupSettingInfoEx
{
    public ItemId ItemId { get; set; }

    public DateTimeOffset CollectionTime { get; set; }

    public Datatypes.StartupSettingInfo Data { get; set; }
}

/// <summary>
///     Retrieves user and system StartUp setting details.
/// </summary>
public class StartupSettingRetriever(IDtpLog log) : DebugExProperty(log), IStartupSettingRetriever
{
    private readonly IDtpLog _log = log;

    /// <summary>
    ///     Retrieves all the startup settings information.
    ///     It WMI queries System startup information from:
    ///     Win32_StartupCommand
    ///     unlike WmiQuery wrapper, we do not check the length of the query result instead we checkif it is not null
    ///     that validate if the result is multiple or single
    /// </summary>
    /// <returns>
    ///     A <see cref="IEnumerable{StartupSettingInfoEx}" /> containing multiple startup setting informations.
    /// </returns>
    public IEnumerable<StartupSettingInfoEx> GetAllStartupSettingInfo()
    {
        try
        {
            //initialize to indent ItemId
            int count = 0;
            // An empty list is returned when the query yields no collection. null is returned only
            // when an exception is thrown.
            List<StartupSettingInfoEx> allStartupInfo = new List<StartupSettingInfoEx>();

            using var managementObjects = WmiQueryHelper.GetWmiData("root\\CIMV2",
                                                                    "Win32_StartupCommand");
            if (managementObjects is null)
            {
                return allStartupInfo;
            }
            //loop each result
            foreach (ManagementObject item in managementObjects)
            {
                //Name can be empty so we need to use command or location to make a unique name
                var nameFromWmi = item.GetValueOrDefault<string>("Name");
                // Used in the ItemId when Name is null. An empty but non-null Name stays in the
                // id.
                var commandFromWmi = item.GetValueOrDefault<string>("Command");
                //adding to the list
                allStartupInfo.Add(new StartupSettingInfoEx
                {
                    ItemId = new ItemId($"Startup_{nameFromWmi ?? commandFromWmi}{count}"),
                    CollectionTime = DateTime.UtcNow,
                    Data = new Datatypes.StartupSettingInfo
                    {
                        //check if name is empty Constructing a unique name with "Startup_" prefix + the location of the command eg:registry path
                        Name = (string.IsNullOrWhiteSpace(nameFromWmi) ? "Startup_" + item.GetValueOrDefault<string>("Location") : nameFromWmi),
                        Location = item.GetValueOrDefault<string>("Location"),
                        Command = item.GetValueOrDefault<string>("Command"),
                        Capability =
                        {
                            ApplicationCapabilities.Software,
                            ApplicationCapabilities.Security,
                            ApplicationCapabilities.OperatingSystem,
                        },
                    },
                });
                //increase the unique count
                count++;
            }

            // Ids are made unique by the running count suffix. For example, two entries named
            // "Foo" become "Startup_Foo0" and "Startup_Foo1".
            return allStartupInfo;
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Operating System information.")
                .Debug($"{nameof(GetAllStartupSettingInfo)}: {ex}");
            return null;
        }
    }
}
