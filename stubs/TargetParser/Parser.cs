/*
 * Stand-in for the maker's TargetParser library (not available): the parser of the description a
 * device target archive carries. The description is XML:
 *
 *   <Target id="…" displayName="…" producer="…" version="…">
 *     <Components>
 *       <Component id="…" name="…" displayName="…" description="…" groups="g1 g2" editor="x_editor.plugin">
 *         <FixConnector id="…" component="…"/>
 *         <SlotConnector id="…" group="…" displayName="…" allowEmpty="true" default="…"/>
 *         <VarConnector id="…" group="…" displayName="…" allowEmpty="true" maxCount="2" ioStrategy="…" default="…"/>
 *       </Component>
 *     </Components>
 *     <VisualConnectors>
 *       <DeviceConnector connector="…"/> <PouConnector connector="…"/> <TaskManagerConnector connector="…"/>
 *       <CommunicationConnector connector="…" coreFile="…"/> <ConnectorGroup id="…" connectors="c1 c2"/>
 *     </VisualConnectors>
 *     <Modifications>
 *       <Modification id="…" displayName="…" description="…">
 *         <Connected connector="…" component="…"/>
 *         <Connectable connector="…" components="c1 c2"/>
 *       </Modification>
 *     </Modifications>
 *     <ProjectWritingFiles><File name="…"/></ProjectWritingFiles>
 *     <HotReloadFile name="…"/>
 *   </Target>
 *
 * Lists are separated by white space. allowEmpty is true and default, description, displayName,
 * groups and editor are empty where not given; maxCount, ioStrategy and coreFile are optional. An
 * element the format does not know, or a required attribute that is missing, makes the
 * description invalid (InvalidDataException).
 */
using System.Xml.Linq;

namespace TargetParser;

public interface ITargetParser
{
    TargetDescription Parse(Stream description);
}

public sealed class Parser : ITargetParser
{
    public TargetDescription Parse(Stream description)
    {
        var target = XDocument.Load(description).Root ?? throw new InvalidDataException("The target description is empty.");
        if (target.Name.LocalName != "Target")
            throw Unknown(target);

        return new TargetDescription(
            Required(target, "id"),
            Required(target, "displayName"),
            Optional(target, "producer"),
            Required(target, "version"),
            [.. Children(target, "Components").Select(ParseComponent)],
            [.. Children(target, "VisualConnectors").Select(ParseVisualConnector)],
            [.. Children(target, "Modifications").Select(ParseModification)],
            [.. Children(target, "ProjectWritingFiles").Select(file => Required(Expect(file, "File"), "name"))],
            target.Element("HotReloadFile") is { } hotReloadFile ? Required(hotReloadFile, "name") : string.Empty);
    }

    private static ComponentDescription ParseComponent(XElement component) =>
        new(Required(Expect(component, "Component"), "id"),
            Required(component, "name"),
            Optional(component, "displayName"),
            Optional(component, "description"),
            List(component, "groups"),
            Optional(component, "editor"),
            component.ToString(SaveOptions.DisableFormatting),
            [.. component.Elements().Select(ParseConnector)]);

    private static ConnectorDescription ParseConnector(XElement connector) =>
        connector.Name.LocalName switch
        {
            "FixConnector" => new ConnectorDescription(ConnectorKind.Fix, Required(connector, "id"), Required(connector, "component"),
                false, string.Empty, Optional(connector, "displayName"), null, null),
            "SlotConnector" => new ConnectorDescription(ConnectorKind.Slot, Required(connector, "id"), Optional(connector, "default"),
                AllowEmpty(connector), Required(connector, "group"), Optional(connector, "displayName"), null, null),
            "VarConnector" => new ConnectorDescription(ConnectorKind.Var, Required(connector, "id"), Optional(connector, "default"),
                AllowEmpty(connector), Required(connector, "group"), Optional(connector, "displayName"), MaxCount(connector),
                (string?)connector.Attribute("ioStrategy")),
            _ => throw Unknown(connector)
        };

    private static VisualConnectorDescription ParseVisualConnector(XElement connector) =>
        connector.Name.LocalName switch
        {
            "DeviceConnector" => Single(VisualConnectorKind.Device, connector),
            "PouConnector" => Single(VisualConnectorKind.Pou, connector),
            "TaskManagerConnector" => Single(VisualConnectorKind.TaskManager, connector),
            "CommunicationConnector" => new VisualConnectorDescription(VisualConnectorKind.Communication, null, [Required(connector, "connector")],
                (string?)connector.Attribute("coreFile")),
            "ConnectorGroup" => new VisualConnectorDescription(VisualConnectorKind.Group, Required(connector, "id"), List(connector, "connectors"), null),
            _ => throw Unknown(connector)
        };

    private static VisualConnectorDescription Single(VisualConnectorKind kind, XElement connector) =>
        new(kind, null, [Required(connector, "connector")], null);

    private static ModificationDescription ParseModification(XElement modification) =>
        new(Required(Expect(modification, "Modification"), "id"),
            (string?)modification.Attribute("displayName"),
            Optional(modification, "description"),
            modification.Elements().Where(e => e.Name.LocalName == "Connected")
                .ToDictionary(e => Required(e, "connector"), e => Required(e, "component")),
            modification.Elements().Where(e => Expect(e, "Connected", "Connectable").Name.LocalName == "Connectable")
                .ToDictionary(e => Required(e, "connector"), e => List(e, "components")));

    private static IEnumerable<XElement> Children(XElement target, string container) =>
        target.Element(container)?.Elements() ?? [];

    private static XElement Expect(XElement element, params string[] names) =>
        names.Contains(element.Name.LocalName) ? element : throw Unknown(element);

    private static string Required(XElement element, string attribute) =>
        (string?)element.Attribute(attribute)
        ?? throw new InvalidDataException($"The target description lacks the attribute {attribute} of {element.Name.LocalName}.");

    private static string Optional(XElement element, string attribute) =>
        (string?)element.Attribute(attribute) ?? string.Empty;

    private static IReadOnlyList<string> List(XElement element, string attribute) =>
        Optional(element, attribute).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);

    private static bool AllowEmpty(XElement connector) =>
        connector.Attribute("allowEmpty") is not { } allowEmpty || (bool)allowEmpty;

    private static int? MaxCount(XElement connector) =>
        connector.Attribute("maxCount") is { } maxCount ? (int)maxCount : null;

    private static InvalidDataException Unknown(XElement element) =>
        new($"The target description has an element the format does not know: {element.Name.LocalName}.");
}
