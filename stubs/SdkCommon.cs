// Replacement of the SDK's WMI helper (SmarterWmiHelper), its WMI extensions and its item identifier.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

namespace Torritix.TechHub.Sdk.Common
{
    /// <summary>Queries every instance of one class in root\cimv2.</summary>
    public class SmarterWmiHelper(string className)
    {
        /// <summary>The instances, or null when the query fails.</summary>
        public WmiInstances Get()
        {
            using var collection = WmiQueryHelper.GetWmiData(@"root\cimv2", className);
            return collection is null ? null : new WmiInstances(collection.Cast<ManagementObject>());
        }
    }

    /// <summary>The instances of one query; disposing them disposes each one.</summary>
    public sealed class WmiInstances(IEnumerable<ManagementObject> instances) : List<ManagementObject>(instances), IDisposable
    {
        public void Dispose() => ForEach(i => i.Dispose());
    }
}

namespace Torritix.TechHub.Sdk.Common.Identifiers
{
    /// <summary>The identifier of a collected item.</summary>
    public class ItemId(string id)
    {
        public override string ToString() => id;
    }
}

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions
{
    public static class WmiExtensions
    {
        /// <summary>The property as T, converted where needed; the default where it is absent or cannot convert.</summary>
        public static T GetValueOrDefault<T>(this ManagementBaseObject instance, string propertyName, T defaultValue = default)
        {
            switch (instance[propertyName])
            {
                case null:
                    return defaultValue;
                case T value:
                    return value;
                case IConvertible value:
                    try
                    {
                        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                    }
                    catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException)
                    {
                        return defaultValue;
                    }
                default:
                    return defaultValue;
            }
        }

        /// <summary>
        ///     A CIM datetime (yyyyMMddHHmmss.ffffff and the offset from UTC in minutes) as a UTC DateTime;
        ///     default(DateTime) in UTC where the text is not one.
        /// </summary>
        public static DateTime ConvertToUtcDateTime(this string cimDateTime)
        {
            if (cimDateTime is { Length: 25 } && (cimDateTime[21] == '+' || cimDateTime[21] == '-') &&
                DateTime.TryParseExact(cimDateTime[..21], "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var local) &&
                int.TryParse(cimDateTime[21..], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var offset))
            {
                return DateTime.SpecifyKind(local.AddMinutes(-offset), DateTimeKind.Utc);
            }

            return DateTime.SpecifyKind(default, DateTimeKind.Utc);
        }
    }
}
