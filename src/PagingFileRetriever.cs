/*
 * Reads the Win32_PageFileUsage class through WMI and turns each paging file into a record with
 * its usage percentage, allocated size and name. Each record also gets an identifier and a UTC
 * collection time. After the loop, one summary record adds up current usage and allocated size
 * over all files. Any failure, including a missing query collection, is logged and reaches the
 * caller as null rather than as an exception.
 */
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Management;

namespace Torritix.TechHub.Plugins
{
    public class PagingFileRetriever(IDtpLog log) : IPagingFileRetriever
    {
        private readonly IDtpLog _log = log;

        /// <inheritdoc/>
        public List<PagingFileInfoEx>? GetPagingFileInformation()
        {
            try
            {
                using WmiHelper wmiHelper = new("ROOT\\CIMV2", "Win32_PageFileUsage");

                ManagementObjectCollection? managementObjects = wmiHelper.Collection;

                // A null collection is thrown only to reach the catch below, so the caller still
                // gets null.
                if (managementObjects is null)
                {
                    _log.Error("Failure during the collection of Operating System information.").Debug("Unknown error during WMI query");

                    throw new NotSupportedException("Unknown error during WMI query");
                }

                uint currentSizeInMegabytes = 0;
                uint allocatedSizeInMegabytes = 0;

                // The capacity is one more than the WMI row count, which leaves room for the
                // summary record added after the loop.
                List<PagingFileInfoEx> result = new(managementObjects.Count + 1);

                foreach (ManagementBaseObject p in managementObjects)
                {
                    var pageFileLabel = p.GetValueOrDefault<string>("Name");
                    var usageInMegabytes = p.GetValueOrDefault<uint>("CurrentUsage");
                    var sizeInMegabytes = p.GetValueOrDefault<uint>("AllocatedBaseSize");

                    // The percentage is computed in float, so 512 MB used of 2048 MB allocated
                    // gives 25.
                    PagingFileInfoEx pagingFileInformation = new ()
                    {
                        ItemId = new("PageFile_" + pageFileLabel),
                        CollectionTime = DateTimeOffset.UtcNow,
                        Data = new()
                        {
                            UsagePercentage = 100f * usageInMegabytes / sizeInMegabytes,
                            AllocatedBaseSizeInMegabytes = sizeInMegabytes,
                            Location = pageFileLabel,
                            Description = pageFileLabel,
                            Capability = {"Software"},
                        }
                    };

                    result.Add(pagingFileInformation);

                    // These running totals feed the summary record.
                    currentSizeInMegabytes += usageInMegabytes;
                    allocatedSizeInMegabytes += sizeInMegabytes;
                }

                // Add in the summary row
                PagingFileInfoEx pagingFileInformationSummary = new()
                {
                    ItemId = new("PageFile_Total"),
                    CollectionTime = DateTimeOffset.UtcNow,
                    Data = new()
                    {
                        UsagePercentage = allocatedSizeInMegabytes == 0 ? 0f : 100f * currentSizeInMegabytes / allocatedSizeInMegabytes,
                        AllocatedBaseSizeInMegabytes = allocatedSizeInMegabytes,
                        Description = "PageFile_Total",
                        Capability = { "Software" }
                    }
                };

                // The total is appended last, so with no paging files the list holds only this
                // row, at 0 percent. Rows of 512/2048 and 256/1024 give 768/3072, or 25 percent.
                result.Add(pagingFileInformationSummary);

                return result;
            }
            catch (Exception ex)
            {
                // Every exception ends here and is logged with its full text.
                _log.Error("Failure during the collection of Operating System information.").Debug($"Failed to retrieve the Paging File information, exception: {ex}");
            }

            // This line is reached only after a caught failure.
            return null;
        }
    }
}
