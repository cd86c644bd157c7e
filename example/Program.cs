/*
 * The start: a console program that does the host's part (ModuleHost) and no more. It reads typed
 * commands, one a line, from standard input or from the file named as argument; each line becomes
 * one ProjectTree.Messages command or query with a reply channel, or makes a stand-in of the IDE's
 * other modules publish one of its events. After each line it prints the events the module
 * published and the result that came back ("no answer" after the timeout), and the errors the
 * host's error agent and the stand-ins got. `help` lists the verbs.
 *
 * A component is named by its UId or by the name the module announced it under (DeviceAddedEvent,
 * PouComponentAddedEvent, ComponentAddedEvent, ...); the host chooses new UIds, and a line may give
 * them. Settings: --projects <folder> (PROJECTTREE_PROJECTS; project files are relative to it),
 * --device <folder> (PROJECTTREE_DEVICE; what is written to the device), --ide-version <version>,
 * --timeout <seconds>, --verbose (the stand-ins' log on standard error), --debug (the module keeps
 * the build folder: it reads the host's command line from Avalonia's desktop lifetime, which the
 * example sets up with its arguments, without a window).
 */
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Example;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;
using ProjectTree.Messages.Query;
using UniformResourceName;

var options = new Dictionary<string, string>();
string? script = null;
for (var i = 0; i < args.Length; i++)
    if (args[i] is "--verbose" or "--debug")
        options[args[i][2..]] = "yes";
    else if (args[i].StartsWith("--") && i + 1 < args.Length)
        options[args[i][2..]] = args[++i];
    else
        script = args[i];
string Setting(string name, string variable, string fallback) =>
    options.GetValueOrDefault(name) ?? Environment.GetEnvironmentVariable(variable) ?? fallback;

var projects = Path.GetFullPath(Setting("projects", "PROJECTTREE_PROJECTS", "projects"));
var ideVersion = Version.Parse(Setting("ide-version", "PROJECTTREE_IDE_VERSION", "1.0"));
Avalonia.AppBuilder.Configure<Avalonia.Application>()
    .UseStandardRuntimePlatformSubsystem().UseWindowingSubsystem(() => { }, "none").UseRenderingSubsystem(() => { }, "none")
    .SetupWithLifetime(new Avalonia.Controls.ApplicationLifetimes.ClassicDesktopStyleApplicationLifetime { Args = args });
SynchronizationContext.SetSynchronizationContext(null); // no UI loop runs Avalonia's context
var host = new ModuleHost(Path.GetFullPath(Setting("device", "PROJECTTREE_DEVICE", "device")), options.ContainsKey("verbose") ? Console.Error : null)
{
    Timeout = TimeSpan.FromSeconds(double.Parse(Setting("timeout", "PROJECTTREE_TIMEOUT", "30"))),
};
var names = new Dictionary<string, Guid>();
var urns = new Dictionary<Guid, Urn>();
DeviceAddedEvent? device = null;
int shownEvents = 0, shownErrors = 0;
string? outcome = null;

Guid Id(string token) =>
    Guid.TryParse(token, out var uid) ? uid : names.TryGetValue(token, out uid) ? uid : throw new ArgumentException($"no component named {token}");
Urn UrnOf(string token) => urns.TryGetValue(Id(token), out var urn) ? urn : throw new ArgumentException($"no plug-in known for {token}");
Guid NewId(string[] a, int at) => a.Length > at ? Guid.Parse(a[at]) : Guid.NewGuid();
Guid Device() => device?.DeviceUId ?? throw new ArgumentException("no device announced yet");
string ProjectFile(string name) => Path.GetFullPath(name, projects);

async Task Ask<T>(Func<ReturnAddressHeader<T>, Command> command) where T : class =>
    outcome = await host.Ask(command) is { } result ? $"result {Show(result, 0)}" : "no answer";

async Task Await<T>(Command command) where T : Event
{
    var from = host.Events.Received.Count;
    await host.Broker.Send(command);
    try
    {
        await host.Events.WaitFor<T>(host.Timeout, from);
    }
    catch (TimeoutException)
    {
        outcome = "no answer";
    }
}

var verbs = new Dictionary<string, (string Args, Func<string[], Task> Run)>
{
    ["load-targets"] = ("", _ => Await<TargetsLoadedEvent>(new LoadTargetsCommand())),
    ["create"] = ("<target> <modification> <file> [project-uid]", a => Ask<CreateNewProjectResult>(h =>
        new CreateNewProjectCommand(h, NewId(a, 3), a[0], ProjectFile(a[2]), a[1], Environment.UserName, ideVersion))),
    ["open"] = ("<file>", a => Ask<OpenProjectFromFileResult>(h => new OpenProjectFromFileCommand(h, ProjectFile(a[0]), ideVersion))),
    ["save"] = ("", _ => Ask<SaveProjectResult>(h => new SaveProjectCommand(h))),
    ["reset"] = ("", _ => Ask<ResetResult>(h => new ResetCommand(h))),
    ["add"] = ("<target-component> <name> <parent> [new-uid]", a => Ask<AddNewComponentResult>(h =>
        new AddNewComponentCommand(h, NewId(a, 3), Device(), a[0], a[1], Id(a[2])))),
    ["remove-pou"] = ("<pou>", a => Ask<RemoveComponentResult>(h => new RemovePouComponentCommand(h, Id(a[0]), Device(), UrnOf(a[0])))),
    ["remove-task"] = ("<task>", a => Ask<RemoveComponentResult>(h => new RemoveTaskComponentCommand(h, Id(a[0]), Device(), UrnOf(a[0])))),
    ["remove-communication"] = ("<component>", a => Ask<RemoveComponentResult>(h =>
        new RemoveCommunicationComponentCommand(h, Id(a[0]), UrnOf(a[0]), Device()))),
    ["remove-configurator-device"] = ("<device>", a => Ask<RemoveComponentResult>(h => new RemoveConfiguratorDeviceCommand(h, Id(a[0]), UrnOf(a[0])))),
    ["rename"] = ("<component> <new-name>", a => Ask<RenameComponentResult>(h => new RenameComponentCommand(h, Id(a[0]), a[1], UrnOf(a[0])))),
    ["sync-name"] = ("<component> <new-name>", a => Ask<SyncComponentNameResult>(h => new SyncComponentNameCommand(h, Id(a[0]), a[1], UrnOf(a[0])))),
    ["change-file-name"] = ("<component>", a => Ask<ChangeFileNameByComponentNameResult>(h =>
        new ChangeFileNameByComponentNameCommand(h, Id(a[0]), UrnOf(a[0])))),
    ["rollback"] = ("<component>", a => Ask<RollbackComponentChangesResult>(h => new RollbackComponentChangesCommand(h, Id(a[0]), UrnOf(a[0])))),
    ["link"] = ("<task> <order> <program> [<order> <program>]...", a => Ask<AddProgramLinksToTaskResult>(h =>
        new AddProgramLinksToTaskCommand(h, Id(a[0]), [.. a.Skip(1).Where((_, i) => i % 2 == 0).Select(int.Parse)], [.. a.Skip(2).Where((_, i) => i % 2 == 0)]))),
    ["unlink"] = ("<task> <order> <program>", a => Ask<RemoveComponentResult>(h => new RemoveProgramLinkFromTaskCommand(h, Id(a[0]), int.Parse(a[1]), a[2]))),
    ["import-tags"] = ("<configurator-device> <slave-device>", a => Ask<ImportTagsResult>(h => new ImportTagsCommand(h, Id(a[0]), Id(a[1]), UrnOf(a[1])))),
    ["can-add"] = ("<parent> <target-component>", a => Ask<Message>(h => new CanAddComponentQuery(h, Id(a[0]), a[1]))),
    ["can-link"] = ("<task> <program-count>", a => Ask<Message>(h => new CanLinkProgramsToTaskQuery(h, Id(a[0]), int.Parse(a[1])))),
    ["build"] = ("", _ => Await<ProjectBuildingCompletedEvent>(new BuildProjectCommand())),
    ["write"] = ("", _ => Await<ProjectToDeviceWritingCompletedEvent>(new WriteProjectToDeviceCommand())),
    ["online"] = ("", _ => host.Broker.Send(new EnableOnlineModeCommand())),
    // What the user does in the other modules: the stand-in publishes the event the module takes.
    ["programs-linked"] = ("<task> <program>...", a => host.Plugins.PublishProgramsLinkedToTask(Id(a[0]), a[1..])),
    ["program-unlinked"] = ("<task> <order>", a => host.Plugins.PublishProgramUnlinkedFromTask(Id(a[0]), int.Parse(a[1]))),
    ["link-order-changed"] = ("<task> <old-order> <new-order>", a =>
        host.Plugins.PublishProgramLinkOrderChanged(Id(a[0]), int.Parse(a[1]), int.Parse(a[2]))),
    ["link-valid"] = ("<task> <order>", a => host.Plugins.PublishProgramLinkBecomeValid(Id(a[0]), int.Parse(a[1]))),
    ["link-invalid"] = ("<task> <order> <message>", a => host.Plugins.PublishProgramLinkBecameInvalid(Id(a[0]), int.Parse(a[1]), a[2])),
    ["error-detected"] = ("<component>", a => host.Plugins.PublishComponentErrorDetected(Id(a[0]))),
    ["error-fixed"] = ("<component>", a => host.Plugins.PublishComponentErrorFixed(Id(a[0]))),
    ["unavailable"] = ("<component>", a => host.Plugins.PublishComponentBecameUnavailable(Id(a[0]))),
    ["name-mismatch"] = ("<component> <name>", a => host.Plugins.PublishNameMismatchWithFileNameDetected(Id(a[0]), a[1])),
    ["name-mismatch-fixed"] = ("<component>", a => host.Plugins.PublishNameMismatchWithFileNameFixed(Id(a[0]))),
    ["connection-applied"] = ("<login> <password> <address> <port>", a => host.Plugins.PublishConnectionSettingsApplied(
        device?.ConnectionSettingsComponentUId ?? throw new ArgumentException("no device announced yet"), a[0], a[1], a[2], a[3])),
    ["add-device-request"] = ("<device-name>", a => host.Configurator.PublishAddDeviceRequestCreated(a[0])),
    ["device-tags"] = ("<configurator-device> <tag>...", a =>
    {
        host.Configurator.SetTags(Id(a[0]), a[1..]);
        return Task.CompletedTask;
    }),
    // The next request of the named command type fails in the stand-in that takes it (StandInEndPoint.RefuseNext).
    ["refuse"] = ("<command-type>", a =>
    {
        if (!host.StandIns.Any(standIn => Refuses(standIn, a[0])))
            throw new ArgumentException($"no stand-in can refuse {a[0]}");
        return Task.CompletedTask;
    }),
};

static bool Refuses(Modules.StandInEndPoint standIn, string command)
{
    try
    {
        standIn.RefuseNext(command);
        return true;
    }
    catch (ArgumentException)
    {
        return false;
    }
}

verbs["help"] = ("", _ =>
{
    foreach (var (verb, (usage, _)) in verbs)
        Console.WriteLine($"  {verb} {usage}".TrimEnd());
    return Task.CompletedTask;
});

// Prints the events, then the errors, that came since the last call, and learns the names the events announce.
void ShowNews()
{
    foreach (var @event in host.Events.Received.Skip(shownEvents))
    {
        shownEvents++;
        Console.WriteLine($"event {Show(@event, 0)}");
        device = @event as DeviceAddedEvent ?? device;
        Learn(@event);
    }

    var errors = host.Errors.Errors.Concat(host.StandIns.SelectMany(s => s.Errors)).ToList();
    foreach (var error in errors.Skip(shownErrors))
        Console.WriteLine($"error {error.GetType().Name}: {error.Message}");
    shownErrors = errors.Count;
}

void Learn(object announced)
{
    var uid = Get<Guid?>(announced, "ComponentUId", "UniqueId", "DeviceUId");
    var name = Get<string>(announced, "InstanceName", "Name");
    if (uid is { } id && name is not null)
        names[name] = id;
    if (uid is { } known && Get<Urn>(announced, "PluginUrn") is { } urn)
        urns[known] = urn;
    if (Get<ProjectTree.Messages.ProjectComponent>(announced, "Component") is { } component)
        Learn(component);
}

static T? Get<T>(object o, params string[] properties) =>
    properties.Select(p => o.GetType().GetProperty(p)?.GetValue(o)).OfType<T>().FirstOrDefault();

// One line: the type's name and its get-only properties that hold a value, one level deep; below
// that, and in a collection, an object shows its first property.
static string Show(object? value, int depth) => value switch
{
    null => "null",
    string or Guid or Urn or Version => value.ToString()!,
    IEnumerable items => $"[{string.Join(", ", items.Cast<object>().Select(item => Show(item, 2)))}]",
    ValueType => value.ToString()!,
    _ when depth > 1 => $"{value.GetType().Name}({Show(Properties(value).FirstOrDefault()?.GetValue(value), 2)})",
    _ => $"{value.GetType().Name} {{{string.Join(", ", Properties(value).Select(p => $"{p.Name}={Show(p.GetValue(value), depth + 1)}"))}}}",
};

static IEnumerable<PropertyInfo> Properties(object value) =>
    value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
        .Where(p => !p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetValue(value) is not null);

var input = script is null ? Console.In : File.OpenText(script);
var echo = script is not null || Console.IsInputRedirected;
while (await input.ReadLineAsync() is { } line)
{
    if (line.Trim() is "" or ['#', ..])
        continue;
    if (echo)
        Console.WriteLine($"> {line}");
    var tokens = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
    if (!verbs.TryGetValue(tokens[0], out var verb))
    {
        Console.WriteLine($"unknown verb {tokens[0]}; try help");
        continue;
    }

    var arguments = tokens[1..];
    if (arguments.Length < verb.Args.Split(' ', StringSplitOptions.RemoveEmptyEntries).TakeWhile(a => a.StartsWith('<')).Count())
    {
        Console.WriteLine($"usage: {tokens[0]} {verb.Args}");
        continue;
    }

    try
    {
        await verb.Run(arguments);
    }
    catch (Exception e) when (e is ArgumentException or FormatException or InvalidOperationException)
    {
        outcome = $"not sent: {e.Message}";
    }

    await host.Events.Quiet(TimeSpan.FromMilliseconds(300));
    ShowNews();
    if (outcome is not null)
        Console.WriteLine(outcome);
    outcome = null;
}
