/*
 * Holds the state used to continue creating a project: the settings and connection-settings file
 * lists, device id, project file name, device target id, modification id, completion header,
 * connection settings id and authors. The constructor checks the inputs it relies on and throws
 * before any property is set. A built instance therefore always has non-empty lists and non-blank
 * strings for the checked fields.
 */
using AgentModel.Messages;
using ProjectTree.Application.Domain.Project;
using FunctionalProgramming;
using System;
using Error = FunctionalProgramming.Error;

namespace ProjectTree.Application.Messages;

internal sealed class ContinueCreateProject
{
    internal ContinueCreateProject(FList<string> settingsFileNames, FList<string> connectionSettingsFileNames, Guid deviceComponentUId, string projectFileName, string deviceTargetId, string modificationId, CompletionHeader header, Guid connectionSettingsUId, string authors)
    {
        // Each check throws ArgumentException naming the parameter that failed, and the first
        // failing check wins. For example, an empty settings list together with an empty device
        // Guid reports only settingsFileNames.
        if (settingsFileNames.IsEmpty)
        {
            throw new ArgumentException(null, nameof(settingsFileNames));
        }

        if (connectionSettingsFileNames.IsEmpty)
        {
            throw new ArgumentException(null, nameof(connectionSettingsFileNames));
        }

        // Only the device id is tested against Guid.Empty; connectionSettingsUId, header and
        // authors are stored without checks.
        if (deviceComponentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(deviceComponentUId));
        }

        if (string.IsNullOrWhiteSpace(projectFileName))
        {
            throw new ArgumentException(null, nameof(projectFileName));
        }

        if (string.IsNullOrWhiteSpace(deviceTargetId))
        {
            throw new ArgumentException(null, nameof(deviceTargetId));
        }

        if (string.IsNullOrWhiteSpace(modificationId))
        {
            throw new ArgumentException(null, nameof(modificationId));
        }

        SettingsFileNames = settingsFileNames;
        ConnectionSettingsFileNames = connectionSettingsFileNames;
        DeviceComponentUId = deviceComponentUId;
        ProjectFileName = projectFileName;
        DeviceTargetId = deviceTargetId;
        ModificationId = modificationId;
        Header = header;
        ConnectionSettingsUId = connectionSettingsUId;
        Authors = authors;
    }

    internal FList<string> SettingsFileNames { get; }
    internal FList<string> ConnectionSettingsFileNames { get; }
    internal Guid DeviceComponentUId { get; }
    internal string ProjectFileName { get; }
    internal string DeviceTargetId { get; }
    internal string ModificationId { get; }
    internal CompletionHeader Header { get; }

    /// <summary>
    /// ConnectionSettingsUId contains the generated device connection settings Uid
    /// </summary>
    public Guid ConnectionSettingsUId { get; }

    /// <summary>
    /// Authors contains the name of the project authors
    /// </summary>
    public string Authors { get; }
}
