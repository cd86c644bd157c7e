/*
 * Builds per-user application-data paths, versioned by the entry assembly, and per-instance
 * connection-settings file paths.
 */
using System;
using System.IO;
using System.Reflection;

namespace ProjectTree.Application;

public sealed class PathExtensions
{
    public const string CompanyName = "Jalmenex";

    public const string ProductName = "Alta";

    public const string PackageManagerManifestFileName = "Fort.toml";

    public static string ProductVersion
        => Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? string.Empty;

    public static string UserAppDataPath
        => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
            CompanyName,
            ProductName,
            ProductVersion);

    /// <summary>
    /// This static field is computed once when the type initializes, whereas the properties above
    /// are recomputed on every read.
    /// </summary>
    public static string BinCatalog = Path.Combine(UserAppDataPath, "Bin");

    /// <summary>
    /// Example: project C:\P and instance Plc1 give C:\P\ConnectionSettings\Plc1.json; any
    /// extension already on the instance name is replaced.
    /// </summary>
    public static string CreateConnectionSettingsFileName(string projectPath, string instanceName)
        => Path.Combine(projectPath, "ConnectionSettings", Path.ChangeExtension(instanceName, ".json"));
}
