/*
 * The host's part, shared by the example and the tests: the MessageBroker and the host's services
 * (the stand-ins in stubs/Host), the stand-ins of the IDE's other modules (stubs/Modules) registered
 * on the broker for their commands, the module's CompositionRoot created with the host's services
 * and registered for the ProjectTree.Messages commands, and an end point that records every
 * ProjectTree.Messages event the module publishes.
 */
using Host;
using MessageBus;
using MessageBus.MessageHeaders;
using Modules;

namespace ProjectTree.Example;

public sealed class ModuleHost
{
    /// <param name="deviceFolder">Where the device link stores what is written to the device; a new temp folder when null.</param>
    /// <param name="log">Where the stand-ins and the host's log write what they do; nowhere when null.</param>
    public ModuleHost(string? deviceFolder = null, TextWriter? log = null)
    {
        Errors = new ErrorAgent();
        Log = new LogAgent(log);
        ReturnAddress = new ReturnAddress(Errors.Send);
        Plugins = new EditorPlugins(Broker, log);
        Configurator = new Configurator(Broker, log);
        DeviceLink = new DeviceLink(deviceFolder ?? Directory.CreateTempSubdirectory("projecttree-device-").FullName, log);
        StandIns =
        [
            Plugins, Configurator, DeviceLink, new Shell(log), new Extensions(Configurator, log),
            new ProjectBuilder(Plugins, null, log), new OnlineModeModule(DeviceLink, log),
        ];
        foreach (var standIn in StandIns)
            Broker.Register(standIn, standIn.CommandNamespaces);
        Root = new CompositionRoot(Broker, Errors, Log, new CancellationAgent(), ReturnAddress, new LanguageServerProxyAgent(Log));
        Broker.Register(Root, "ProjectTree.Messages");
        Broker.Register(Events);
    }

    public MessageBroker Broker { get; } = new();

    public ErrorAgent Errors { get; }

    public LogAgent Log { get; }

    public ReturnAddress ReturnAddress { get; }

    public CompositionRoot Root { get; }

    public EventRecorder Events { get; } = new();

    public EditorPlugins Plugins { get; }

    public Configurator Configurator { get; }

    public DeviceLink DeviceLink { get; }

    /// <summary>Every stand-in of the IDE's other modules, as registered on the broker.</summary>
    public IReadOnlyList<StandInEndPoint> StandIns { get; }

    /// <summary>How long Ask waits for a result.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Sends the command made with a header whose channel takes its result, and gives the result;
    /// null when none came within Timeout.
    /// </summary>
    public async Task<T?> Ask<T>(Func<ReturnAddressHeader<T>, Command> command) where T : class
    {
        var answer = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        await Broker.Send(command(ReturnAddress.CreateHeader(ReturnAddress.CreateSingleMessageChannel<T>(result =>
        {
            answer.TrySetResult(result);
            return Task.CompletedTask;
        }))));
        try
        {
            return await answer.Task.WaitAsync(Timeout);
        }
        catch (TimeoutException)
        {
            return null;
        }
    }
}

/// <summary>Takes every ProjectTree.Messages event on the broker and keeps it, in the order it came.</summary>
public sealed class EventRecorder : IMessageEndPoint
{
    private readonly List<Event> _events = [];
    private TaskCompletionSource _arrived = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public IReadOnlyList<Event> Received
    {
        get
        {
            lock (_events)
                return _events.ToArray();
        }
    }

    /// <summary>The first event of type <typeparamref name="T"/> recorded at index <paramref name="from"/> or later; fails after the timeout.</summary>
    public async Task<T> WaitFor<T>(TimeSpan timeout, int from = 0) where T : Event
    {
        var until = DateTime.UtcNow + timeout;
        while (true)
        {
            Task arrived;
            lock (_events)
            {
                if (_events.Skip(from).OfType<T>().FirstOrDefault() is { } found)
                    return found;
                arrived = _arrived.Task;
            }

            await arrived.WaitAsync(until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero);
        }
    }

    /// <summary>Returns once no event has come for <paramref name="quiet"/>.</summary>
    public async Task Quiet(TimeSpan quiet)
    {
        while (true)
        {
            Task arrived;
            lock (_events)
                arrived = _arrived.Task;
            if (await Task.WhenAny(arrived, Task.Delay(quiet)) != arrived)
                return;
        }
    }

    public bool CanHandle(Event @event) => @event.GetType().Namespace?.StartsWith("ProjectTree.Messages", StringComparison.Ordinal) == true;

    public Task Handle(Message message)
    {
        lock (_events)
        {
            _events.Add((Event)message);
            _arrived.SetResult();
            _arrived = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        return Task.CompletedTask;
    }

    public Task UnhandledError(Exception exception) => Task.FromException(exception);
}
