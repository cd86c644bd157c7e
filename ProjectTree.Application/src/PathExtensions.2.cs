/*
 * Builds a per-user application data path from fixed folder names and the entry assembly version.
 * It also builds the path of a connection settings file inside a project.
 */
using System;
using System.IO;
using System.Reflection;

namespace ProjectTree.Application;

public sealed class PathExtensions
{
    public const string CompanyName = "Jalmenex";
    public const string ProductName = "Alta";
    
    /// <summary>
    /// Empty when there is no entry assembly or it has no version; Path.Combine then leaves the
    /// empty segment out.
    /// </summary>
    public static string ProductVersion => 
        Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? string.Empty;
    
    /// <summary>
    /// SpecialFolderOption.Create makes the base application data folder if it does not exist yet;
    /// the subfolders are only combined, not created.
    /// </summary>
    public static string UserAppDataPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        CompanyName, ProductName, ProductVersion);
    
    /// <summary>
    /// This is a static field, so it is computed once when the type is initialized, while
    /// UserAppDataPath is recomputed on each read.
    /// </summary>
    public static string BinCatalog = Path.Combine(UserAppDataPath, "Bin");
    
    /// <summary>
    /// For project path proj and instance Eth1 this gives proj/ConnectionSettings/Eth1.json; an
    /// extension already on the instance name is replaced.
    /// </summary>
    public static string CreateConnectionSettingsFileName(string projectPath, string instanceName) =>
        Path.Combine(projectPath, "ConnectionSettings", Path.ChangeExtension(instanceName, ".json"));
}
