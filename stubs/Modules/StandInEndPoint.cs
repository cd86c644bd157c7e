/*
 * Shared part of the plain stand-ins of the IDE's other modules (editor plug-ins, UI shell,
 * extensions bridge, configurator, builder, device link, online mode) that the project-tree module
 * talks to over the message bus. Each stand-in is an end point that the host registers on the
 * broker for its CommandNamespaces. It writes one line per request to the log it is given (nothing
 * when that is null), and RefuseNext makes its next request of a kind fail, the way a module that
 * can't do the work answers. ComponentFile is the text form of the files the stand-ins keep.
 */
using MessageBus;

namespace Modules;

public abstract class StandInEndPoint : MessageEndPoint
{
    private readonly string _name;
    private readonly TextWriter? _log;
    private readonly HashSet<string> _refusable = [];
    private readonly Dictionary<string, int> _refusals = [];
    private readonly List<Exception> _errors = [];

    protected StandInEndPoint(string name, TextWriter? log, params string[] commandNamespaces)
    {
        _name = name;
        _log = log;
        CommandNamespaces = commandNamespaces;
    }

    /// <summary>The namespaces of the commands the module takes, for MessageBroker.Register.</summary>
    public string[] CommandNamespaces { get; }

    /// <summary>What the handling of a request threw, oldest first.</summary>
    public IReadOnlyList<Exception> Errors
    {
        get
        {
            lock (_errors)
                return _errors.ToArray();
        }
    }

    /// <summary>Guards the state of the module: requests and the host's calls come on different threads.</summary>
    protected object Gate { get; } = new();

    /// <summary>
    /// Makes the next request of the command type named <paramref name="commandName"/> (e.g.
    /// nameof(AddChildComponentCommand)) fail; called twice, the next two fail.
    /// </summary>
    public void RefuseNext(string commandName)
    {
        lock (_refusals)
        {
            if (!_refusable.Contains(commandName))
                throw new ArgumentException($"The {_name} can't be made to refuse {commandName}.", nameof(commandName));
            _refusals[commandName] = _refusals.GetValueOrDefault(commandName) + 1;
        }
    }

    /// <summary>Registers the handler of a command that the module can refuse (see RefuseNext).</summary>
    protected void Take<TCommand>(Func<TCommand, Task> handler) where TCommand : Command
    {
        lock (_refusals)
            _refusable.Add(typeof(TCommand).Name);
        RegisterCommandHandler(handler);
    }

    protected readonly record struct Outcome<T>(T Value, string Text);

    protected static Outcome<T> Done<T>(T value, string text) => new(value, text);

    /// <summary>
    /// Works out the answer to a request under the gate and writes the request with its outcome to
    /// the log. A refused request, or work that throws, gives <paramref name="failure"/>.
    /// </summary>
    protected T Answer<T>(Command command, string request, T failure, Func<Outcome<T>> work)
    {
        Outcome<T> outcome;
        if (Refuses(command))
            outcome = new(failure, "refused");
        else
            try
            {
                lock (Gate)
                    outcome = work();
            }
            catch (Exception exception)
            {
                Record(exception);
                outcome = new(failure, $"failed: {exception.Message}");
            }

        Print($"{request}: {outcome.Text}");
        return outcome.Value;
    }

    protected void Print(string line)
    {
        if (_log is null)
            return;
        lock (_log)
            _log.WriteLine($"[{_name}] {line}");
    }

    public override Task UnhandledError(Exception exception)
    {
        Record(exception);
        Print($"error: {exception.Message}");
        return Task.CompletedTask;
    }

    private bool Refuses(Command command)
    {
        lock (_refusals)
        {
            var name = command.GetType().Name;
            if (_refusals.GetValueOrDefault(name) == 0)
                return false;
            _refusals[name]--;
            return true;
        }
    }

    private void Record(Exception exception)
    {
        lock (_errors)
            _errors.Add(exception);
    }
}

/// <summary>
/// The text of a file that a stand-in keeps (a component's file, a configurator device's file):
/// one "key=value" a line, a key may come on several lines (e.g. "link=1 Main" for each program
/// link of a task), and a line "error" marks the content as faulty, so the builder fails on it.
/// Other lines are kept as they are.
/// </summary>
public static class ComponentFile
{
    public const string ErrorMarker = "error";

    internal static List<string> Read(string path) => [.. File.ReadAllLines(path)];

    internal static void Write(string path, IEnumerable<string> lines)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllLines(path, lines);
    }

    internal static string? Get(IEnumerable<string> lines, string key) => GetAll(lines, key).FirstOrDefault();

    internal static IEnumerable<string> GetAll(IEnumerable<string> lines, string key) =>
        lines.Where(line => IsKey(line, key)).Select(line => line[(key.Length + 1)..]);

    /// <summary>The lines with the values of <paramref name="key"/> replaced by <paramref name="values"/>, in the place of the first.</summary>
    internal static List<string> Set(IEnumerable<string> lines, string key, IEnumerable<string> values)
    {
        var result = lines.ToList();
        var at = result.FindIndex(line => IsKey(line, key));
        result.RemoveAll(line => IsKey(line, key));
        result.InsertRange(at < 0 ? result.Count : at, values.Select(value => $"{key}={value}"));
        return result;
    }

    /// <summary>Sets the values of <paramref name="key"/> in the file.</summary>
    internal static void Update(string path, string key, params string[] values) => Write(path, Set(Read(path), key, values));

    internal static bool HasError(string path) =>
        File.Exists(path) && File.ReadLines(path).Any(line => line.Trim() == ErrorMarker);

    private static bool IsKey(string line, string key) =>
        line.Length > key.Length && line[key.Length] == '=' && line.StartsWith(key, StringComparison.Ordinal);
}
