/*
 * The project the tests of the jobs drive through CompositionRoot as the example joins it (ModuleHost,
 * with the stand-ins of the IDE's other modules): the targets are loaded, a project of the shipped
 * target is created and its device, POUs, task manager and communications are learnt from the events
 * it announces; components are added, the project saved, reset and opened again. What the stand-ins
 * are sent is written to a log the tests can wait on.
 */
using System.Text;
using MessageBus;
using ProjectTree.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;

namespace ProjectTree.Tests;

/// <summary>A project of the shipped target, made and driven through a ModuleHost of its own.</summary>
internal sealed class TestProject
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
    public static readonly Version IdeVersion = new(1, 0);

    /// <param name="name">The name of the project's file and of its folder, under a new temp folder.</param>
    public TestProject(string name)
    {
        Host = new ModuleHost(log: Log);
        FileName = Path.Combine(Directory.CreateTempSubdirectory("projecttree-").FullName, name, $"{name}.ptproj");
    }

    /// <summary>The lines the stand-ins write.</summary>
    public LogLines Log { get; } = new();

    public ModuleHost Host { get; }

    public string FileName { get; }

    public string Folder => Path.GetDirectoryName(FileName)!;

    public Guid ProjectUId { get; } = Guid.NewGuid();

    /// <summary>The UIds the created project announced its device, POUs, task manager and communications with.</summary>
    public Guid Device { get; private set; }

    public Guid Pous { get; private set; }

    public Guid TaskManager { get; private set; }

    public Guid Communications { get; private set; }

    /// <summary>The events recorded at index <paramref name="from"/> or later.</summary>
    public List<Event> EventsFrom(int from) => [.. Host.Events.Received.Skip(from)];

    /// <summary>The first event of type <typeparamref name="T"/> recorded at index <paramref name="from"/> or later, waiting for it.</summary>
    public Task<T> WaitFor<T>(int from = 0) where T : Event => Host.Events.WaitFor<T>(Timeout, from);

    /// <summary>The first event of type <typeparamref name="T"/> from index <paramref name="from"/> that matches, waiting for it.</summary>
    public async Task<T> Find<T>(int from, Func<T, bool> match) where T : Event
    {
        while (true)
        {
            var found = await WaitFor<T>(from);
            if (match(found))
                return found;
            from = Host.Events.Received.ToList().IndexOf(found) + 1;
        }
    }

    /// <summary>The component a ComponentAddedEvent announced under <paramref name="uid"/>; the adds of tasks and communication components answer before they announce.</summary>
    public async Task<ProjectComponent> Announced(Guid uid) => (await Find<ComponentAddedEvent>(0, e => e.Component.UniqueId == uid)).Component;

    public async Task<TargetsLoadedEvent> LoadTargets()
    {
        await Host.Broker.Send(new LoadTargetsCommand());
        return await WaitFor<TargetsLoadedEvent>();
    }

    /// <summary>Loads the targets and creates the project, which must succeed; gives the device it announced.</summary>
    public async Task<DeviceAddedEvent> Create()
    {
        await LoadTargets();
        Assert.False((await Host.Ask<CreateNewProjectResult>(h =>
            new CreateNewProjectCommand(h, ProjectUId, "basic_controller", FileName, "standard", "tests", IdeVersion)))?.IsFailure);
        var device = await WaitFor<DeviceAddedEvent>();
        Device = device.DeviceUId;
        Pous = (await WaitFor<PouAddedEvent>()).ComponentUId;
        TaskManager = (await WaitFor<TaskManagerAddedEvent>()).UniqueId;
        // The communications are announced apart from the task manager, in either order.
        await Find<ComponentAddedEvent>(0, e => e.Component is CommunicationsComponent);
        Communications = Host.Events.Received.OfType<ComponentAddedEvent>().Select(e => e.Component).OfType<CommunicationsComponent>().Single().UniqueId;
        return device;
    }

    /// <summary>Asks for the component to be added under <paramref name="parent"/>; gives the UId asked for and the result.</summary>
    public async Task<(Guid UId, AddNewComponentResult? Result)> AskToAdd(string kind, string name, Guid parent)
    {
        var uid = Guid.NewGuid();
        return (uid, await Host.Ask<AddNewComponentResult>(h => new AddNewComponentCommand(h, uid, Device, kind, name, parent)));
    }

    /// <summary>Adds the component, which must succeed, and gives its UId.</summary>
    public async Task<Guid> Add(string kind, string name, Guid parent)
    {
        var (uid, result) = await AskToAdd(kind, name, parent);
        Assert.False(result?.IsFailure, $"{kind} {name}");
        return uid;
    }

    /// <summary>The configurator asks for a device; gives the device the module announced once the project was saved with it.</summary>
    public async Task<ConfiguratorDeviceAddedEvent> AddDevice(string name)
    {
        var from = Host.Events.Received.Count;
        await Host.Configurator.PublishAddDeviceRequestCreated(name);
        var added = await WaitFor<ConfiguratorDeviceAddedEvent>(from);
        await WaitFor<ProjectSavedEvent>(from);
        return added;
    }

    public Task<AddProgramLinksToTaskResult?> Link(Guid task, params (int Order, string Program)[] links) =>
        Host.Ask<AddProgramLinksToTaskResult>(h => new AddProgramLinksToTaskCommand(h, task, [.. links.Select(l => l.Order)], [.. links.Select(l => l.Program)]));

    public async Task Save() => Assert.False((await Host.Ask<SaveProjectResult>(h => new SaveProjectCommand(h)))?.IsFailure);

    public async Task Reset() => Assert.False((await Host.Ask<ResetResult>(h => new ResetCommand(h)))?.IsFailure);

    /// <summary>Resets and opens the project; gives the index of the first event of the opening.</summary>
    public async Task<int> Reopen()
    {
        await Reset();
        var from = Host.Events.Received.Count;
        Assert.False((await Host.Ask<OpenProjectFromFileResult>(h => new OpenProjectFromFileCommand(h, FileName, IdeVersion)))?.IsFailure);
        // A save before may announce itself late: the open's own save comes after the project it announces.
        var created = await WaitFor<ProjectCreatedEvent>(from);
        await WaitFor<ProjectSavedEvent>(Host.Events.Received.ToList().IndexOf(created));
        return from;
    }
}

/// <summary>The lines the stand-ins write to their log, for waiting on what they were sent.</summary>
internal sealed class LogLines : TextWriter
{
    private readonly List<string> _lines = [];
    private TaskCompletionSource _written = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public override Encoding Encoding => Encoding.UTF8;

    public override void WriteLine(string? value)
    {
        lock (_lines)
        {
            _lines.Add(value ?? "");
            _written.SetResult();
            _written = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }

    /// <summary>Returns once <paramref name="line"/> was written; fails after TestProject.Timeout.</summary>
    public async Task WaitFor(string line)
    {
        var until = DateTime.UtcNow + TestProject.Timeout;
        while (true)
        {
            Task written;
            lock (_lines)
            {
                if (_lines.Contains(line))
                    return;
                written = _written.Task;
            }

            var left = until - DateTime.UtcNow;
            if (left <= TimeSpan.Zero)
                Assert.Fail($"not logged: {line}\n{this}");
            await Task.WhenAny(written, Task.Delay(left));
        }
    }

    /// <summary>Every line written so far.</summary>
    public override string ToString()
    {
        lock (_lines)
            return string.Concat(_lines.Select(line => line + NewLine));
    }
}
