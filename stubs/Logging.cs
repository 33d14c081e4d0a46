// Replacement of the SDK's logger interface (IDtpLog), and a console logger for the example host.
using System;

namespace Torritix.TechHub.Sdk.Common.Utilities.Logging;

/// <summary>The log that the host hands each retriever; every call returns the log so calls chain.</summary>
public interface IDtpLog
{
    IDtpLog Error(string message);

    IDtpLog Error(Exception exception, string message);

    IDtpLog Debug(string message);

    IDtpLog Debug(Exception exception, string message);

    IDtpLog Trace(string message);
}

/// <summary>Writes each entry to standard error with its level.</summary>
public class ConsoleDtpLog : IDtpLog
{
    public IDtpLog Error(string message) => Write("Error", message);

    public IDtpLog Error(Exception exception, string message) => Write("Error", $"{message}: {exception}");

    public IDtpLog Debug(string message) => Write("Debug", message);

    public IDtpLog Debug(Exception exception, string message) => Write("Debug", $"{message}: {exception}");

    public IDtpLog Trace(string message) => Write("Trace", message);

    private IDtpLog Write(string level, string message)
    {
        Console.Error.WriteLine($"[{level}] {message}");
        return this;
    }
}
