/*
 * Stand-in for the maker's TargetParser library (not available): the plain description of a
 * device target that the parser reads from a target archive. It knows nothing of the module's
 * domain; the module's TargetSerializer builds its DeviceTarget from it.
 */
namespace TargetParser;

/// <summary>A device target: its identity, its components and how they connect.</summary>
public sealed class TargetDescription(
    string id,
    string displayName,
    string producer,
    string version,
    IReadOnlyList<ComponentDescription> components,
    IReadOnlyList<VisualConnectorDescription> visualConnectors,
    IReadOnlyList<ModificationDescription> modifications,
    IReadOnlyList<string> projectWritingFiles,
    string hotReloadFile)
{
    public string Id { get; } = id;
    public string DisplayName { get; } = displayName;
    public string Producer { get; } = producer;
    public string Version { get; } = version;
    public IReadOnlyList<ComponentDescription> Components { get; } = components;
    public IReadOnlyList<VisualConnectorDescription> VisualConnectors { get; } = visualConnectors;
    public IReadOnlyList<ModificationDescription> Modifications { get; } = modifications;

    /// <summary>The files of a built project that are written to the device, relative to the build folder.</summary>
    public IReadOnlyList<string> ProjectWritingFiles { get; } = projectWritingFiles;

    public string HotReloadFile { get; } = hotReloadFile;
}

/// <summary>
/// One component of the target. <see cref="Source"/> is the component's own description text, as
/// the target gives it to the editor plug-ins.
/// </summary>
public sealed class ComponentDescription(
    string id,
    string name,
    string displayName,
    string description,
    IReadOnlyList<string> groups,
    string editorPluginName,
    string source,
    IReadOnlyList<ConnectorDescription> connectors)
{
    public string Id { get; } = id;
    public string Name { get; } = name;
    public string DisplayName { get; } = displayName;
    public string Description { get; } = description;

    /// <summary>The connection groups the component belongs to.</summary>
    public IReadOnlyList<string> Groups { get; } = groups;

    public string EditorPluginName { get; } = editorPluginName;
    public string Source { get; } = source;
    public IReadOnlyList<ConnectorDescription> Connectors { get; } = connectors;
}

public enum ConnectorKind
{
    /// <summary>Always holds its default component.</summary>
    Fix,

    /// <summary>Holds at most one component of its group.</summary>
    Slot,

    /// <summary>Holds any number of components of its group, up to <see cref="ConnectorDescription.MaxCount"/>.</summary>
    Var
}

/// <summary>
/// A connector of a component. <see cref="MaxCount"/> is null when the connector sets no limit;
/// <see cref="IoStrategy"/> is set when the limit is counted in I/O size rather than in components.
/// </summary>
public sealed class ConnectorDescription(
    ConnectorKind kind,
    string id,
    string defaultComponentId,
    bool allowEmpty,
    string group,
    string displayName,
    int? maxCount,
    string? ioStrategy)
{
    public ConnectorKind Kind { get; } = kind;
    public string Id { get; } = id;
    public string DefaultComponentId { get; } = defaultComponentId;
    public bool AllowEmpty { get; } = allowEmpty;
    public string Group { get; } = group;
    public string DisplayName { get; } = displayName;
    public int? MaxCount { get; } = maxCount;
    public string? IoStrategy { get; } = ioStrategy;
}

public enum VisualConnectorKind
{
    Device,
    Pou,
    TaskManager,
    Communication,

    /// <summary>Several connectors shown as one group.</summary>
    Group
}

/// <summary>
/// Where the project tree shows a part of the device. <see cref="GroupId"/> is set for a
/// <see cref="VisualConnectorKind.Group"/> only; the other kinds name one connector.
/// <see cref="CoreFile"/> is the communications core source file a
/// <see cref="VisualConnectorKind.Communication"/> may name, relative to the project folder.
/// </summary>
public sealed class VisualConnectorDescription(VisualConnectorKind kind, string? groupId, IReadOnlyList<string> connectorIds, string? coreFile)
{
    public VisualConnectorKind Kind { get; } = kind;
    public string? GroupId { get; } = groupId;
    public IReadOnlyList<string> ConnectorIds { get; } = connectorIds;
    public string? CoreFile { get; } = coreFile;
}

/// <summary>
/// One hardware variant of the target: the component it connects at a connector, and the
/// components it offers at a connector.
/// </summary>
public sealed class ModificationDescription(
    string id,
    string? displayName,
    string description,
    IReadOnlyDictionary<string, string> connectedComponents,
    IReadOnlyDictionary<string, IReadOnlyList<string>> connectableComponents)
{
    public string Id { get; } = id;
    public string? DisplayName { get; } = displayName;
    public string Description { get; } = description;

    /// <summary>Connector id → id of the component connected there.</summary>
    public IReadOnlyDictionary<string, string> ConnectedComponents { get; } = connectedComponents;

    /// <summary>Connector id → ids of the components that may be connected there.</summary>
    public IReadOnlyDictionary<string, IReadOnlyList<string>> ConnectableComponents { get; } = connectableComponents;
}
