/*
 * The format of the project file, an XML document written from a ProjectSnapshot and read back as
 * the DeserializeResult the open-project saga builds the project from:
 *
 *   <Project UniqueId="…" Authors="…" CreatedWithIdeVersion="1.0" LastEditedWithIdeVersion="1.0">
 *     <Device TargetUniqueId="…" TargetVersion="…" ModificationId="…" TargetComponentId="…" PluginUrn="…">
 *       <File>Device/Device.dev</File>
 *       <ConnectionSettings TargetComponentId="" PluginUrn="…"><File>…</File></ConnectionSettings>
 *       <TaskManager TargetComponentId="" PluginUrn="…"> <Component …/> (one per task) </TaskManager>
 *       <Pous> <Component …/> (programs, functions, function blocks) </Pous>
 *       <Communications> <Component …> <Component …/> (its children) </Component> </Communications>
 *     </Device>
 *     <ConfiguratorDevice TargetComponentId="" PluginUrn="…"><File>…</File></ConfiguratorDevice>
 *   </Project>
 *
 * Every component is written as its target component id, its editor plug-in URN and its files,
 * relative to the project file's folder, in the order the project holds them; children follow
 * their parent. Instance names are not written: a component opens under the name of its files.
 * Program links are not written either: the task editor keeps them in the task's own files and
 * gives them back when the task is opened. Ports and limits come from the device target again.
 */
using System.Xml.Linq;
using FunctionalProgramming;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages.ProjectSerializer;
using UniformResourceName;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.DAL;

internal static class ProjectFile
{
    internal static XDocument From(ProjectSnapshot project) =>
        new(new XElement("Project",
            new XAttribute("UniqueId", project.UniqueId),
            new XAttribute("Authors", project.MetaData.Authors ?? string.Empty),
            IdeVersion("CreatedWithIdeVersion", project.MetaData.CreatedWithIdeVersion),
            IdeVersion("LastEditedWithIdeVersion", project.MetaData.LastEditedWithIdeVersion),
            project.Device.Match(device => Device(device, project.MetaData), () => null),
            project.ConfiguratorDevices.Select(device =>
                Node("ConfiguratorDevice", string.Empty, device.FileNames, device.Urn, project.MetaData.FileName.GetFilePath()))));

    /// <summary>
    /// A file without an IDE version gives None for it; a file without a task manager gives an
    /// empty one, as a project without programs gives an empty list.
    /// </summary>
    internal static DeserializeResult Read(XDocument document, string fileName) =>
        Some(document.Root)
            .Where(root => root.Name == "Project")
            .Map(project => new DeserializeResult(
                Guid.Parse(Required(project, "UniqueId")),
                fileName,
                project.Elements("Device").Select(ReadDevice).ToFList(),
                project.Elements("ConfiguratorDevice")
                    .Select(device => new DeserializedConfiguratorDeviceData(Files(device), ToUrn((string?)device.Attribute("PluginUrn") ?? string.Empty)))
                    .ToFList(),
                (string?)project.Attribute("Authors") ?? string.Empty,
                ReadVersion(project, "LastEditedWithIdeVersion"),
                ReadVersion(project, "CreatedWithIdeVersion")))
            .ValueOrThrow(() => new InvalidDataException($"{fileName} is not a project file."));

    private static XElement Device(DeviceComponentSnapshot device, MetaData metaData)
    {
        var directory = metaData.FileName.GetFilePath();
        return Node("Device", device.TargetComponentId, device.FileNames, device.Content.PluginUrn, directory,
            new XAttribute("TargetUniqueId", device.TargetUniqueId),
            new XAttribute("TargetVersion", metaData.DeviceTargetUIds
                .Zip(metaData.DeviceTargetVersions)
                .Where(target => string.Equals(target.First, device.TargetUniqueId, StringComparison.Ordinal))
                .Select(target => target.Second)
                .FirstOrDefault() ?? string.Empty),
            new XAttribute("ModificationId", device.ModificationId),
            Node("ConnectionSettings", string.Empty, device.ConnectionSettings.FileNames, device.ConnectionSettings.Content.PluginUrn, directory),
            device.TaskManagerComponent.Match(
                taskManager => Node("TaskManager", string.Empty, taskManager.FileNames, taskManager.Content.PluginUrn, directory,
                    Components(taskManager.TaskPort, directory)),
                () => null),
            new XElement("Pous", device.PouComponent.Match(pou => Components(pou.PouPort, directory), () => [])),
            new XElement("Communications", device.CommunicationComponent.Match(communications => Components(communications.Port, directory), () => [])));
    }

    private static IEnumerable<XElement> Components(ProjectComponentPortSnapshot port, string directory) =>
        Connected(port).Select(component => Component(component, directory)).ToArray();

    private static IEnumerable<NewProjectComponentSnapshot> Connected(PortSnapshot<NewProjectComponent, NewProjectComponentSnapshot> port) =>
        port switch
        {
            ProjectComponentPortSnapshot wrapper => Connected(wrapper.Port),
            VarPortSnapshot<NewProjectComponent, NewProjectComponentSnapshot> var => var.ConnectedComponents,
            SlotPortSnapshot<NewProjectComponent, NewProjectComponentSnapshot> slot => slot.ConnectedComponent is { } connected ? [connected] : [],
            _ => throw new NotSupportedException($"A port of kind {port.GetType().Name} can't be written.")
        };

    private static XElement Component(NewProjectComponentSnapshot component, string directory) =>
        component switch
        {
            ProgramComponentSnapshot program => Node("Component", program.TargetComponentId, program.FileNames, program.EditorInfo.PluginUrn, directory),
            FunctionComponentSnapshot function => Node("Component", function.TargetComponentId, function.FileNames, function.Content.PluginUrn, directory),
            FunctionBlockComponentSnapshot functionBlock => Node("Component", functionBlock.TargetComponentId, functionBlock.FileNames, functionBlock.Content.PluginUrn, directory),
            TaskComponentSnapshot task => Node("Component", task.TargetComponentId, task.FileNames, task.Content.PluginUrn, directory),
            TcpMasterComponentSnapshot master => Node("Component", master.TargetComponentId, master.FileNames, master.Content.PluginUrn, directory,
                Components(master.Port, directory)),
            SerialMasterComponentSnapshot master => Node("Component", master.TargetComponentId, master.FileNames, master.Content.PluginUrn, directory,
                master.Ports.SelectMany(port => Components(port, directory)).ToArray()),
            ModbusSlaveComponentSnapshot slave => Node("Component", slave.TargetComponentId, slave.FileNames, slave.EditorInfo.PluginUrn, directory,
                Components(slave.Port, directory)),
            TcpSlaveComponentSnapshot slave => Node("Component", slave.TargetComponentId, slave.FileNames, slave.Content.PluginUrn, directory),
            SerialSlaveComponentSnapshot slave => Node("Component", slave.TargetComponentId, slave.FileNames, slave.EditorInfo.PluginUrn, directory),
            SerialUartInterfaceSnapshot uart => Node("Component", uart.TargetComponentId, uart.FileNames, uart.EditorInfo.PluginUrn, directory),
            TcpServerInterfaceSnapshot server => Node("Component", server.TargetComponentId, server.FileNames, server.EditorInfo.PluginUrn, directory),
            UartInterfaceSnapshot uart => Node("Component", uart.TargetComponentId, uart.FileNames, uart.EditorInfo.PluginUrn, directory),
            _ => throw new NotSupportedException($"A component of kind {component.GetType().Name} can't be written.")
        };

    private static XElement Node(string name, string targetComponentId, ComponentFileNames fileNames, Urn pluginUrn, string directory,
        params object?[] content) =>
        new(name,
            new XAttribute("TargetComponentId", targetComponentId),
            new XAttribute("PluginUrn", pluginUrn),
            fileNames.GetRelativeFileNames(directory).Select(fileName => new XElement("File", fileName)),
            content);

    private static XAttribute? IdeVersion(string name, Version? version) =>
        version is null ? null : new XAttribute(name, version);

    private static DeserializedDeviceData ReadDevice(XElement device) =>
        new(ReadComponent(device),
            Required(device, "TargetUniqueId"),
            Required(device, "TargetVersion"),
            Required(device, "ModificationId"),
            ReadComponents(device.Element("Communications")),
            device.Element("TaskManager") is { } taskManager ? ReadComponent(taskManager) : new(string.Empty, FList<string>.Empty, string.Empty, FList<DeserializedProjectComponentData>.Empty),
            ReadComponents(device.Element("Pous")),
            ReadComponent(device.Element("ConnectionSettings") ?? throw new InvalidDataException("A device of the project file has no connection settings.")));

    private static FList<DeserializedProjectComponentData> ReadComponents(XElement? container) =>
        (container?.Elements("Component") ?? []).Select(ReadComponent).ToFList();

    private static DeserializedProjectComponentData ReadComponent(XElement component) =>
        new((string?)component.Attribute("TargetComponentId") ?? string.Empty,
            Files(component),
            (string?)component.Attribute("PluginUrn") ?? string.Empty,
            ReadComponents(component));

    private static FList<string> Files(XElement component) =>
        component.Elements("File").Select(file => file.Value).ToFList();

    private static Option<Version> ReadVersion(XElement project, string name) =>
        ((string?)project.Attribute(name)).AsOption().Map(System.Version.Parse);

    /// <summary>
    /// Read the way DeserializedProjectComponentData reads its plug-in name: a full URN as it is,
    /// anything else as the name of the plug-in.
    /// </summary>
    private static Urn ToUrn(string pluginName) =>
        Urn.TryParse(pluginName, out var urn) ? urn : Urn.FromNss(pluginName);

    private static string Required(XElement element, string attribute) =>
        (string?)element.Attribute(attribute)
        ?? throw new InvalidDataException($"The project file lacks the attribute {attribute} of {element.Name.LocalName}.");
}
