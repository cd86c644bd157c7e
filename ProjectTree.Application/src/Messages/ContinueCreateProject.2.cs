/*
 * Internal command holding what is needed to carry on creating a project. It carries the settings
 * and connection-settings file name lists, the device component UId, the project file name, device
 * target id and modification name, a header and a connection settings UId. Unlike the other
 * messages it does not derive from Message and keeps its CompletionHeader as a plain property. The
 * constructor checks six arguments in parameter order and throws ArgumentException naming the
 * first one that fails, before assigning anything.
 */
using System;
using AgentModel.Messages;
using FunctionalProgramming;

namespace ProjectTree.Application.Messages;

internal sealed class ContinueCreateProject
{
    internal FList<string> SettingsFileNames { get; }

    internal FList<string> ConnectionSettingsFileNames { get; }
    
    internal Guid DeviceComponentUId { get; }
    
    internal string ProjectFileName { get; }
    
    internal string DeviceTargetId { get; }
    
    internal string ModificationName { get; }
    
    internal CompletionHeader Header { get; }
    
    public Guid ConnectionSettingsUId { get; }

    internal ContinueCreateProject(
        FList<string> settingsFileNames, 
        FList<string> connectionSettingsFileNames,
        Guid deviceComponentUId,
        string projectFileName,
        string deviceTargetId,
        string modificationName, 
        CompletionHeader header, 
        Guid connectionSettingsUId)
    {
        // Both file lists must hold at least one entry; the names inside them are not inspected.
        if (settingsFileNames.IsEmpty)
        {
            throw new ArgumentException(null, nameof(settingsFileNames));
        }
        
        if (connectionSettingsFileNames.IsEmpty)
        {
            throw new ArgumentException(null, nameof(connectionSettingsFileNames));
        }
        
        if (deviceComponentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(deviceComponentUId));
        }
        
        // The three strings must contain non-whitespace text; null, empty and blank all fail.
        if (string.IsNullOrWhiteSpace(projectFileName))
        {
            throw new ArgumentException(null, nameof(projectFileName));
        }
        
        if (string.IsNullOrWhiteSpace(deviceTargetId))
        {
            throw new ArgumentException(null, nameof(deviceTargetId));
        }
        
        if (string.IsNullOrWhiteSpace(modificationName))
        {
            throw new ArgumentException(null, nameof(modificationName));
        }
     
        SettingsFileNames = settingsFileNames;
        ConnectionSettingsFileNames = connectionSettingsFileNames;
        DeviceComponentUId = deviceComponentUId;
        ProjectFileName = projectFileName;
        DeviceTargetId = deviceTargetId;
        ModificationName = modificationName;
        // Header and ConnectionSettingsUId are not checked, so an empty Guid is accepted for the
        // connection settings UId.
        Header = header;
        ConnectionSettingsUId = connectionSettingsUId;
    }
}
