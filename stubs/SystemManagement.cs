// Replacement of System.Management (the WMI client), whose real package throws on Linux. SELECT queries are
// answered from the stand-in machine's "wmi" section; class and property names are case-insensitive and a
// property absent from an instance reads as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using StandIns;

namespace System.Management;

/// <summary>A WMI failure, such as a query for a class that the machine does not have.</summary>
public class ManagementException(string message) : Exception(message);

public class ManagementObjectSearcher(string scope, string queryString) : IDisposable
{
    /// <summary>
    /// Only a bare SELECT … FROM class matches this pattern. A WHERE clause, or anything else after
    /// the class name, throws Invalid query in this stub, while System.Management accepts full WQL.
    /// </summary>
    private static readonly Regex Select = new(@"^\s*SELECT\s+(?<properties>.+?)\s+FROM\s+(?<class>\w+)\s*$",
        RegexOptions.IgnoreCase);

    public ManagementObjectCollection Get()
    {
        var query = Select.Match(queryString);
        if (!query.Success)
        {
            throw new ManagementException($"Invalid query: {queryString}");
        }
        var path = scope.StartsWith(@"\\.\") ? scope[4..] : scope;
        if (!StandInMachine.Wmi.TryGetValue(path, out var classes))
        {
            throw new ManagementException($"Invalid namespace: {scope}");
        }
        if (!classes.TryGetValue(query.Groups["class"].Value, out var instances))
        {
            throw new ManagementException($"Invalid class: {query.Groups["class"].Value}");
        }
        var selected = query.Groups["properties"].Value.Trim();
        var names = selected == "*" ? null : selected.Split(',').Select(n => n.Trim()).ToArray();
        return new ManagementObjectCollection(instances.Select(i => new ManagementObject(names is null
            ? i
            : names.ToDictionary(n => n, n => i.GetValueOrDefault(n), StringComparer.OrdinalIgnoreCase))).ToList());
    }

    public void Dispose()
    {
    }
}

public class ManagementObjectCollection : IEnumerable, IDisposable
{
    private readonly List<ManagementObject> _objects;

    internal ManagementObjectCollection(List<ManagementObject> objects) => _objects = objects;

    public int Count => _objects.Count;

    public IEnumerator GetEnumerator() => _objects.GetEnumerator();

    public void Dispose() => _objects.ForEach(o => o.Dispose());
}

public class ManagementBaseObject : IDisposable
{
    internal ManagementBaseObject(IDictionary<string, object> properties) => Properties = new PropertyDataCollection(properties);

    public PropertyDataCollection Properties { get; }

    public object this[string propertyName] => Properties[propertyName].Value;

    public object GetPropertyValue(string propertyName) => this[propertyName];

    public void Dispose()
    {
    }
}

public class ManagementObject : ManagementBaseObject
{
    internal ManagementObject(IDictionary<string, object> properties) : base(properties)
    {
    }
}

public class PropertyDataCollection
{
    private readonly IDictionary<string, object> _properties;

    internal PropertyDataCollection(IDictionary<string, object> properties) => _properties = properties;

    /// <summary>
    /// A property the object lacks reads as null here, while System.Management throws a
    /// ManagementException for it.
    /// </summary>
    public PropertyData this[string propertyName] =>
        new(propertyName, _properties.TryGetValue(propertyName, out var value) ? value : null);
}

public class PropertyData(string name, object value)
{
    public string Name { get; } = name;

    public object Value { get; } = value;
}
