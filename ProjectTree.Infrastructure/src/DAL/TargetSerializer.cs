/*
 * Loads device targets from their archives. Each archive (*.zip) holds its description in
 * target.xml; the target parser reads it, and the description is built into a DeviceTarget: its
 * metadata, components with their connectors, the connection groups the components name, the
 * visual connectors, the modifications and the file names for writing to the device and for hot
 * reload. An archive that can't be read, or whose description doesn't make a consistent target,
 * is reported to the error agent and skipped. The targets read are then created in the device
 * target repository in the order of their paths; the request's handler goes with the last one, so
 * the repository raises DeviceTargetRepositoryInitialized once every target is in.
 */
using System.Collections.Immutable;
using System.IO.Compression;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using TargetParser;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.DAL;

internal sealed class TargetSerializer : BaseAgent
{
    /// <summary>
    /// The archive entry that holds the target's description.
    /// </summary>
    private const string DescriptionEntryName = "target.xml";

    private readonly IAgent<Exception> _errorHandler;
    private readonly ITargetParser _parser;
    private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepository;

    public TargetSerializer(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, ITargetParser parser,
        IRepositoryAgent<DeviceTarget> deviceTargetRepository)
        : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _parser = parser;
        _deviceTargetRepository = deviceTargetRepository;
        RegisterHandler<DeserializeDeviceTargetsFromPath>(Handle);
    }

    private async Task Handle(DeserializeDeviceTargetsFromPath command)
    {
        var targets = FList<DeviceTarget>.Empty;
        foreach (var path in command.DeviceTargetPaths)
            targets = await TryCatch(() => Read(path))
                .Match(
                    target => Task.FromResult(targets.Add(target)),
                    error => _errorHandler.Send(new InvalidDataException($"The device target {path} can't be read.", error))
                        .Then(() => targets));

        foreach (var (target, index) in targets.Select((target, index) => (target, index)))
            await _deviceTargetRepository.Send(new CreateTarget(target, index == targets.Count - 1 ? command.Handler : null));
    }

    private DeviceTarget Read(string path)
    {
        using var archive = ZipFile.OpenRead(path);
        using var description = (archive.GetEntry(DescriptionEntryName)
                                 ?? throw new InvalidDataException($"The archive holds no {DescriptionEntryName}.")).Open();
        return ToDeviceTarget(_parser.Parse(description), path);
    }

    private static DeviceTarget ToDeviceTarget(TargetDescription description, string fileName) =>
        Some(description.Components.Select(ToComponent).ToFList())
            .Map(components => new DeviceTarget(
                new Metadata(description.Id, description.DisplayName, description.Producer, description.Version),
                components,
                fileName,
                ToGroups(description.Components),
                description.VisualConnectors.Select(ToVisualConnector).ToFList(),
                description.Modifications.Select(modification => ToModification(modification, components)).ToFList(),
                new FileNamesForProjectWriting(description.ProjectWritingFiles),
                new HotReloadFileName(description.HotReloadFile)))
            .Unwrap();

    private static Component ToComponent(ComponentDescription component) =>
        new(component.Id,
            component.Name,
            component.Groups.ToImmutableList(),
            component.DisplayName,
            component.Description,
            component.Connectors.Select(ToConnector).ToImmutableList(),
            component.EditorPluginName,
            component.Source);

    private static BaseConnector ToConnector(ConnectorDescription connector) =>
        connector.Kind switch
        {
            ConnectorKind.Fix => new FixConnector(connector.Id, connector.DefaultComponentId),
            ConnectorKind.Slot => new SlotConnector(connector.Id, connector.DefaultComponentId, connector.AllowEmpty, connector.Group,
                connector.DisplayName),
            ConnectorKind.Var => new VarConnector(connector.Id, connector.DefaultComponentId, connector.AllowEmpty, connector.Group,
                ToCalculationStrategy(connector), connector.DisplayName),
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// A limit counted in I/O size has an I/O strategy; a plain limit counts components.
    /// </summary>
    private static Option<BaseCalculationStrategy> ToCalculationStrategy(ConnectorDescription connector) =>
        connector.MaxCount is { } maxCount
            ? Some<BaseCalculationStrategy>(connector.IoStrategy is { } ioStrategy
                ? new SizeCalculationStrategy(maxCount, ioStrategy)
                : new CountCalculationStrategy(maxCount))
            : None;

    /// <summary>
    /// One group for every group name the components give, holding those components in the
    /// order of the description.
    /// </summary>
    private static FList<Group> ToGroups(IEnumerable<ComponentDescription> components) =>
        components
            .SelectMany(component => component.Groups.Select(group => (Group: group, ComponentId: component.Id)))
            .GroupBy(member => member.Group, StringComparer.Ordinal)
            .Select(group => new Group(group.Key, group.Select(member => member.ComponentId), []))
            .ToFList();

    private static BaseVisualConnector ToVisualConnector(VisualConnectorDescription connector) =>
        connector.Kind switch
        {
            VisualConnectorKind.Device => new DeviceVisualConnector(connector.ConnectorIds.Single()),
            VisualConnectorKind.Pou => new PouVisualConnector(connector.ConnectorIds.Single()),
            VisualConnectorKind.TaskManager => new TaskManagerVisualConnector(connector.ConnectorIds.Single()),
            VisualConnectorKind.Communication => new CommunicationVisualConnector(connector.ConnectorIds.Single(), connector.CoreFile),
            VisualConnectorKind.Group => new VisualConnector(connector.GroupId ?? throw new InvalidDataException(), connector.ConnectorIds),
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// The components a modification offers must be components of the target.
    /// </summary>
    private static Modification ToModification(ModificationDescription modification, FList<Component> components) =>
        new(modification.Id,
            modification.Description,
            modification.ConnectedComponents.ToImmutableDictionary(StringComparer.Ordinal),
            modification.ConnectableComponents.ToImmutableDictionary(
                connectable => connectable.Key,
                connectable => connectable.Value
                    .Select(componentId => components.SingleOrDefault(component => string.Equals(component.Id, componentId, StringComparison.Ordinal))
                                           ?? throw new InvalidDataException($"The modification {modification.Id} offers the unknown component {componentId}."))
                    .ToImmutableArray(),
                StringComparer.Ordinal),
            modification.DisplayName.AsOption());
}
