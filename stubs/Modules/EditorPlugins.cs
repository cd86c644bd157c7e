/*
 * Stands in for the IDE's component editor plug-ins behind the PluginsBridge module: the device
 * settings and connection settings editors, the task manager and cyclic task editors, the program,
 * function and function block editors, the Modbus master / slave / slave device editors and the
 * TCP server and UART editors. One end point plays every plug-in; the plug-in URN of a command
 * chooses the kind of component. A component lives in one file in the project folder (see
 * ComponentFile): creating writes it, opening reads it back, renaming and removing change the files,
 * and the task editor keeps a task's program links in the task's file ("link=<order> <program>").
 * Per component the plug-ins hold its plug-in, files and the name its editor shows; a name the
 * user typed and did not save yet is an unsaved change (EditName), which roll back drops.
 * The Publish… methods play what the user does in the editors and publish the events the plug-ins
 * publish then.
 */
using System.Collections.Immutable;
using System.Xml;
using System.Xml.Linq;
using FunctionalProgramming;
using MessageBus;
using PluginsBridge.Messages;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.Events;
using UniformResourceName;
using Serial = PluginsBridge.Messages.ModbusMaster.Serial;
using Tcp = PluginsBridge.Messages.ModbusMaster.Tcp;

namespace Modules;

public sealed class EditorPlugins : StandInEndPoint
{
    /// <summary>
    /// The plug-ins by their URN (made of the editor names of the device target): the kind of
    /// component each makes, the folder and extension of its file, and its component as the
    /// plug-ins answer with it. The task manager has no file.
    /// </summary>
    private static readonly Dictionary<Urn, Kind> Kinds = new()
    {
        [Urn.FromNss("device_settings_editor.plugin")] = new("device", "Device", ".device", c => new ProjectComponent(c.UId, c.Urn)),
        [Urn.FromNss("device_connection_settings_editor.plugin")] = new("connection settings", "ConnectionSettings", ".json", c => new ProjectComponent(c.UId, c.Urn)),
        [Urn.FromNss("task_manager_editor.plugin")] = new("task manager", null, "", c => new ProjectComponent(c.UId, c.Urn)),
        [Urn.FromNss("program_editor.plugin")] = new("program", "POUs", ".prg", c => new ProgramComponent(c.UId, c.Name)),
        [Urn.FromNss("function_editor.plugin")] = new("function", "POUs", ".fun", c => new FunctionComponent(c.UId, c.Name)),
        [Urn.FromNss("function_block_editor.plugin")] = new("function block", "POUs", ".fb", c => new FunctionBlockComponent(c.UId, c.Name)),
        [Urn.FromNss("cyclic_task_editor.plugin")] = new("cyclic task", "Tasks", ".task", c => new CyclicTaskComponent(c.UId, ReadLinks(c).ToFList())),
        [Urn.FromNss("modbus_master_tcp_editor.plugin")] = new("Modbus TCP master", "Communications", ".mbtcp", c => new Tcp.MasterComponent(c.UId)),
        [Urn.FromNss("modbus_slave_device_editor.plugin")] = new("Modbus TCP slave device", "Communications", ".mbtcpdev", c => new Tcp.SlaveComponent(c.UId)),
        [Urn.FromNss("modbus_master_serial_editor.plugin")] = new("Modbus serial master", "Communications", ".mbrtu", c => new Serial.MasterComponent(c.UId)),
        [Urn.FromNss("modbus_serial_slave_editor.plugin")] = new("Modbus serial slave", "Communications", ".mbrtudev", c => new Serial.SlaveComponent(c.UId)),
        [Urn.FromNss("modbus_master_uart_editor.plugin")] = new("serial UART", "Communications", ".mbrtuuart", c => new Serial.UartComponent(c.UId)),
        [Urn.FromNss("modbus_slave_editor.plugin")] = new("Modbus slave", "Communications", ".mbslave", c => new ModbusSlaveComponent(c.UId)),
        [Urn.FromNss("tcp_server_editor.plugin")] = new("TCP server", "Communications", ".tcpserver", c => new TcpServerComponent(c.UId)),
        [Urn.FromNss("uart_editor.plugin")] = new("UART", "Communications", ".uart", c => new UartComponent(c.UId)),
    };

    private readonly IMessageBus _bus;
    private readonly Dictionary<Guid, Held> _held = [];

    /// <param name="bus">Where the plug-ins publish their events (the host's broker).</param>
    public EditorPlugins(IMessageBus bus, TextWriter? log)
        : base("plug-ins", log, "PluginsBridge.Messages.Commands")
    {
        _bus = bus ?? throw new ArgumentNullException(nameof(bus));
        Take<CreateComponentCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"create {c.PluginUrn} \"{c.NewComponentInstanceName}\" {c.NewComponentUId}",
            CreateComponentResult.AsFailure(c.NewComponentUId), () => Create(c))));
        Take<CreateComponentByFileNamesCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"create {c.PluginUrn} {c.ComponentUId} from {string.Join(", ", c.FileNames)}",
            CreateComponentByFileNamesResult.AsFailure(), () => CreateByFileNames(c))));
        Take<AddChildComponentCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"add {c.Child.UniqueId} under {c.ParentComponentUId}", AddChildComponentResult.AsFailure(), () => AddChild(c))));
        Take<OpenComponentFromFileCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"open {c.PluginUrn} {c.ComponentUId} from {string.Join(", ", c.FileNames)}",
            OpenComponentFromFileResult.AsFailure(c.ComponentUId), () => Open(c))));
        RegisterCommandHandler<VerifyComponentCommand>(Handle);
        Take<RemoveComponentCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"remove {c.ComponentUId}", RemoveComponentResult.AsFailure(), () => Remove(c.ComponentUId))));
        Take<RenameComponentCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"rename {c.ComponentUId} to \"{c.NewName}\"", RenameComponentResult.AsFailure(c.ComponentUId), () => Rename(c))));
        Take<SyncComponentNameCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"name {c.ComponentUId} \"{c.NewName}\"", SyncComponentNameResult.AsFailure(), () => Sync(c))));
        Take<LinkProgramsToTaskCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"link {string.Join(", ", c.ProgramNames)} to task {c.TaskComponentUId} at {string.Join(", ", c.ProgramExecutionOrders)}",
            LinkProgramsToTaskResult.AsFailure(c.TaskComponentUId), () => Link(c))));
        Take<UnlinkProgramFromTaskCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"unlink {c.ProgramName} at {c.ProgramExecutionOrder} from task {c.TaskComponentUId}",
            UnlinkProgramFromTaskResult.AsFailure(), () => Unlink(c))));
        Take<ResetPluginsCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            "reset", ResetPluginResult.AsFailure(), Reset)));
        Take<ChangeFileNameByComponentNameCommand>(c => c.ResultChannel.Send(Answer(c,
            $"name the file of {c.ComponentUId} after it", ChangeFileNameByComponentNameResult.AsFailure(c.ComponentUId),
            () => ChangeFileName(c.ComponentUId))));
        Take<RollbackComponentChangesCommand>(c => c.ResultChannel.Send(Answer(c,
            $"roll back {c.ComponentUId}", RollbackComponentChangesResult.AsFailure(), () => Rollback(c.ComponentUId))));
        Take<LinkToDeviceCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"link slave device {c.SlaveDeviceComponentUId} to configurator device {c.ConfiguratorDeviceUId}",
            LinkToDeviceResult.AsFailure(), () => LinkToDevice(c))));
    }

    /// <summary>The files of a component the plug-ins hold; none for one they don't.</summary>
    internal ImmutableArray<string> FilesOf(Guid componentUId)
    {
        lock (Gate)
            return _held.TryGetValue(componentUId, out var held) ? held.Files : [];
    }

    /// <summary>The user types a new name for the component in its editor and does not save it.</summary>
    public void EditName(Guid componentUId, string name)
    {
        lock (Gate)
            Find(componentUId).Name = name;
        Print($"the editor of {componentUId} shows \"{name}\" (not saved)");
    }

    /// <summary>The user links programs to the task in its editor: they go after its last link.</summary>
    public Task PublishProgramsLinkedToTask(Guid taskUId, params string[] programNames)
    {
        lock (Gate)
        {
            var task = FindTask(taskUId);
            var links = ReadLinks(task);
            var first = links.Count == 0 ? 1 : links.Max(link => link.Order) + 1;
            var added = programNames.Select((name, i) => new ProgramLink(name, first + i)).ToList();
            WriteLinks(task, links.Concat(added));
            return Publish(new ProgramsLinkedToTaskEvent(taskUId, [.. added.Select(link => link.Order)], [.. programNames]),
                $"{string.Join(", ", programNames)} linked to {task.Name}");
        }
    }

    /// <summary>The user removes the program link at <paramref name="order"/> in the task's editor.</summary>
    public Task PublishProgramUnlinkedFromTask(Guid taskUId, int order)
    {
        lock (Gate)
        {
            var task = FindTask(taskUId);
            var links = ReadLinks(task);
            var link = FindLink(task, links, order);
            WriteLinks(task, links.Where(other => other != link));
            return Publish(new ProgramUnlinkedFromTaskEvent(taskUId, order, link.ProgramName), $"{link.ProgramName} unlinked from {task.Name}");
        }
    }

    /// <summary>
    /// The user moves the program link at <paramref name="oldOrder"/> to <paramref name="newOrder"/>;
    /// a link there takes the old place. Each link that moves gets its own event.
    /// </summary>
    public async Task PublishProgramLinkOrderChanged(Guid taskUId, int oldOrder, int newOrder)
    {
        List<(ProgramLink Link, int Order)> moves;
        string taskName;
        lock (Gate)
        {
            var task = FindTask(taskUId);
            var links = ReadLinks(task);
            moves = [(FindLink(task, links, oldOrder), newOrder), .. links.Where(link => link.Order == newOrder && newOrder != oldOrder).Select(link => (link, oldOrder))];
            WriteLinks(task, links.Select(link => moves.FirstOrDefault(move => move.Link == link) is ({ } moved, var order)
                ? new ProgramLink(moved.ProgramName, order) : link));
            taskName = task.Name;
        }

        foreach (var (link, order) in moves)
            await Publish(new ProgramLinkOrderChangedEvent(taskUId, link.ProgramName, link.Order, order),
                $"{link.ProgramName} moved from {link.Order} to {order} in {taskName}");
    }

    /// <summary>The task editor finds the program of the link at <paramref name="order"/> again.</summary>
    public Task PublishProgramLinkBecomeValid(Guid taskUId, int order)
    {
        lock (Gate)
        {
            var task = FindTask(taskUId);
            var link = FindLink(task, ReadLinks(task), order);
            return Publish(new ProgramLinkBecomeValidEvent(taskUId, order, link.ProgramName, ImageOf(link.ProgramName)),
                $"{link.ProgramName} in {task.Name} is valid");
        }
    }

    /// <summary>The task editor finds that the program of the link at <paramref name="order"/> can't run.</summary>
    public Task PublishProgramLinkBecameInvalid(Guid taskUId, int order, string errorMessage)
    {
        lock (Gate)
        {
            var task = FindTask(taskUId);
            var link = FindLink(task, ReadLinks(task), order);
            return Publish(new ProgramLinkBecameInvalidEvent(taskUId, order, errorMessage, $"{task.Name}: {link.ProgramName}",
                link.ProgramName, ImageOf(link.ProgramName)), $"{link.ProgramName} in {task.Name} is invalid: {errorMessage}");
        }
    }

    /// <summary>The user saves an error into the component: its file gets the error marker.</summary>
    public Task PublishComponentErrorDetected(Guid componentUId)
    {
        lock (Gate)
        {
            var held = FindWithFile(componentUId);
            if (!ComponentFile.HasError(held.Files[0]))
                ComponentFile.Write(held.Files[0], ComponentFile.Read(held.Files[0]).Append(ComponentFile.ErrorMarker));
            return Publish(new ComponentErrorDetectedEvent(componentUId), $"error in {held.Name}");
        }
    }

    /// <summary>The user saves the component without its error: the error marker leaves its files.</summary>
    public Task PublishComponentErrorFixed(Guid componentUId)
    {
        lock (Gate)
        {
            var held = FindWithFile(componentUId);
            foreach (var file in held.Files.Where(File.Exists))
                ComponentFile.Write(file, ComponentFile.Read(file).Where(line => line.Trim() != ComponentFile.ErrorMarker));
            return Publish(new ComponentErrorFixedEvent(componentUId), $"{held.Name} has no error");
        }
    }

    /// <summary>The component's plug-in can no longer edit it (e.g. its file went away).</summary>
    public Task PublishComponentBecameUnavailable(Guid componentUId)
    {
        lock (Gate)
            return Publish(new ComponentBecameUnavailableEvent(componentUId), $"{Find(componentUId).Name} is unavailable");
    }

    /// <summary>The user saves the component under another name: the file keeps its name, so the two differ.</summary>
    public Task PublishNameMismatchWithFileNameDetected(Guid componentUId, string componentName)
    {
        lock (Gate)
        {
            var held = FindWithFile(componentUId);
            held.Name = componentName;
            ComponentFile.Update(held.Files[0], "name", componentName);
            var fileName = Path.GetFileNameWithoutExtension(held.Files[0]);
            return Publish(new NameMismatchWithFileNameDetectedEvent(componentUId, componentName, fileName),
                $"{componentName} is in the file {fileName}");
        }
    }

    /// <summary>The user saves the component under the name of its file again.</summary>
    public Task PublishNameMismatchWithFileNameFixed(Guid componentUId)
    {
        lock (Gate)
        {
            var held = FindWithFile(componentUId);
            held.Name = Path.GetFileNameWithoutExtension(held.Files[0]);
            ComponentFile.Update(held.Files[0], "name", held.Name);
            return Publish(new NameMismatchWithFileNameFixedEvent(componentUId), $"{held.Name} matches its file");
        }
    }

    /// <summary>The user applies the connection settings: they are saved in the settings' file (not the password).</summary>
    public Task PublishConnectionSettingsApplied(Guid connectionSettingsUId, string login, string password, string ipAddress, string port)
    {
        lock (Gate)
        {
            var held = FindWithFile(connectionSettingsUId);
            if (held.Kind.Name != "connection settings")
                throw new InvalidOperationException($"{held.Name} is a {held.Kind.Name}, not connection settings.");
            var lines = ComponentFile.Set(ComponentFile.Read(held.Files[0]), "login", [login]);
            lines = ComponentFile.Set(lines, "address", [ipAddress]);
            ComponentFile.Write(held.Files[0], ComponentFile.Set(lines, "port", [port]));
            return Publish(new ConnectionSettingsAppliedEvent(login, password, ipAddress, port, connectionSettingsUId),
                $"connect as {login} to {ipAddress}:{port}");
        }
    }

    private Outcome<CreateComponentResult> Create(CreateComponentCommand c)
    {
        var failure = CreateComponentResult.AsFailure(c.NewComponentUId);
        if (!Kinds.TryGetValue(c.PluginUrn, out var kind))
            return Done(failure, "no such plug-in");
        if (kind.Folder is not null && string.IsNullOrEmpty(c.ProjectPath))
            return Done(failure, "no project folder to keep the file in");
        var held = new Held(c.NewComponentUId, c.PluginUrn, kind, c.NewComponentInstanceName,
            kind.Folder is null ? [] : [Path.Combine(c.ProjectPath, kind.Folder, c.NewComponentInstanceName + kind.Extension)],
            GroupsOf(c.Children.FirstOrDefault()));
        foreach (var file in held.Files)
            ComponentFile.Write(file, NewFile(held));
        _held[held.UId] = held;
        return Done(CreateComponentResult.AsSuccess(kind.Make(held), held.Files, held.Groups), $"{kind.Name} {Show(held.Files)}");
    }

    private Outcome<CreateComponentByFileNamesResult> CreateByFileNames(CreateComponentByFileNamesCommand c)
    {
        if (!Kinds.TryGetValue(c.PluginUrn, out var kind))
            return Done(CreateComponentByFileNamesResult.AsFailure(), "no such plug-in");
        if (c.FileNames.IsDefaultOrEmpty)
            return Done(CreateComponentByFileNamesResult.AsFailure(), "no file");
        var held = new Held(c.ComponentUId, c.PluginUrn, kind, Path.GetFileNameWithoutExtension(c.FileNames[0]), c.FileNames, []);
        foreach (var file in held.Files.Where(file => !File.Exists(file)))
            ComponentFile.Write(file, NewFile(held));
        _held[held.UId] = held;
        return Done(CreateComponentByFileNamesResult.AsSuccess(), kind.Name);
    }

    private Outcome<AddChildComponentResult> AddChild(AddChildComponentCommand c)
    {
        if (!_held.TryGetValue(c.ParentComponentUId, out var parent) || !_held.ContainsKey(c.Child.UniqueId))
            return Done(AddChildComponentResult.AsFailure(), "holds no such component");
        parent.Children.Add(c.Child.UniqueId);
        return Done(AddChildComponentResult.AsSuccess(), $"{parent.Name} has {parent.Children.Count} child(ren)");
    }

    private Outcome<OpenComponentFromFileResult> Open(OpenComponentFromFileCommand c)
    {
        var failure = OpenComponentFromFileResult.AsFailure(c.ComponentUId);
        if (!Kinds.TryGetValue(c.PluginUrn, out var kind))
            return Done(failure, "no such plug-in");
        if (c.FileNames.IsDefaultOrEmpty || c.FileNames.Any(file => !File.Exists(file)))
            return Done(failure, "file missing");
        var lines = ComponentFile.Read(c.FileNames[0]);
        if (ComponentFile.Get(lines, "kind") is { } fileKind && fileKind != kind.Name)
            return Done(failure, $"the file holds a {fileKind}, not a {kind.Name}");
        var held = new Held(c.ComponentUId, c.PluginUrn, kind,
            ComponentFile.Get(lines, "name") ?? Path.GetFileNameWithoutExtension(c.FileNames[0]), c.FileNames, GroupsOf(c.TargetComponent));
        _held[held.UId] = held;
        return Done(OpenComponentFromFileResult.AsSuccess(kind.Make(held), held.Groups), $"{kind.Name} \"{held.Name}\"");
    }

    /// <summary>
    /// Checks the component's files: a missing file makes the component unavailable, an error
    /// marker is an error the plug-in reports. The check's answer comes first, then the event.
    /// </summary>
    private async Task Handle(VerifyComponentCommand c)
    {
        Event? found = null;
        string text;
        try
        {
            lock (Gate)
            {
                if (!_held.TryGetValue(c.ComponentUId, out var held))
                    text = "holds no such component";
                else if (held.Files.FirstOrDefault(file => !File.Exists(file)) is { } missing)
                    (found, text) = (new ComponentBecameUnavailableEvent(c.ComponentUId), $"{missing} missing");
                else if (held.Files.Any(ComponentFile.HasError))
                    (found, text) = (new ComponentErrorDetectedEvent(c.ComponentUId), "has an error");
                else
                    text = "fine";
            }
        }
        catch (IOException exception)
        {
            (found, text) = (new ComponentBecameUnavailableEvent(c.ComponentUId), exception.Message);
        }

        Print($"verify {c.ComponentUId}: {text}");
        await c.Header.ResultChannel.Send(new VerifyComponentResult());
        if (found is not null)
            await _bus.Send(found);
    }

    private Outcome<RemoveComponentResult> Remove(Guid componentUId)
    {
        if (!_held.Remove(componentUId, out var held))
            return Done(RemoveComponentResult.AsFailure(), "holds no such component");
        foreach (var file in held.Files.Where(File.Exists))
            File.Delete(file);
        foreach (var parent in _held.Values)
            parent.Children.Remove(componentUId);
        return Done(RemoveComponentResult.AsSuccess(), $"{held.Kind.Name} \"{held.Name}\" {Show(held.Files)} deleted");
    }

    private Outcome<RenameComponentResult> Rename(RenameComponentCommand c)
    {
        var failure = RenameComponentResult.AsFailure(c.ComponentUId);
        if (!_held.TryGetValue(c.ComponentUId, out var held))
            return Done(failure, "holds no such component");
        var renamed = held.Files.Select(file => Path.Combine(Path.GetDirectoryName(file)!, c.NewName + Path.GetExtension(file))).ToImmutableArray();
        if (renamed.Where((file, i) => file != held.Files[i] && File.Exists(file)).FirstOrDefault() is { } taken)
            return Done(failure, $"{taken} exists");
        var hadUnsavedChanges = held.Name != SavedName(held);
        foreach (var (from, to) in held.Files.Zip(renamed))
        {
            if (from != to)
                File.Move(from, to);
            ComponentFile.Update(to, "name", c.NewName);
        }

        held.Name = c.NewName;
        held.Files = renamed;
        return Done(RenameComponentResult.AsSuccess(c.ComponentUId, c.NewName, renamed, hadUnsavedChanges),
            Show(renamed) + (hadUnsavedChanges ? " (the editor has unsaved changes)" : ""));
    }

    private Outcome<SyncComponentNameResult> Sync(SyncComponentNameCommand c)
    {
        if (!_held.TryGetValue(c.ComponentUId, out var held))
            return Done(SyncComponentNameResult.AsFailure(), "holds no such component");
        foreach (var file in held.Files.Where(File.Exists))
            ComponentFile.Update(file, "name", c.NewName);
        held.Name = c.NewName;
        return Done(SyncComponentNameResult.AsSuccess(), $"saved in {Show(held.Files)}");
    }

    private Outcome<ChangeFileNameByComponentNameResult> ChangeFileName(Guid componentUId)
    {
        var failure = ChangeFileNameByComponentNameResult.AsFailure(componentUId);
        if (!_held.TryGetValue(componentUId, out var held) || held.Files.IsEmpty || !File.Exists(held.Files[0]))
            return Done(failure, "holds no such component file");
        var from = held.Files[0];
        var to = Path.Combine(Path.GetDirectoryName(from)!, SavedName(held) + Path.GetExtension(from));
        if (to != from && File.Exists(to))
            return Done(failure, $"{to} exists");
        if (to != from)
            File.Move(from, to);
        held.Files = held.Files.SetItem(0, to);
        return Done(ChangeFileNameByComponentNameResult.AsSuccess(componentUId, to), to);
    }

    private Outcome<RollbackComponentChangesResult> Rollback(Guid componentUId)
    {
        if (!_held.TryGetValue(componentUId, out var held) || held.Files.Any(file => !File.Exists(file)))
            return Done(RollbackComponentChangesResult.AsFailure(), "holds no such component file");
        held.Name = SavedName(held);
        return Done(RollbackComponentChangesResult.AsSuccess(held.Kind.Make(held)), $"\"{held.Name}\" as saved");
    }

    private Outcome<LinkProgramsToTaskResult> Link(LinkProgramsToTaskCommand c)
    {
        var failure = LinkProgramsToTaskResult.AsFailure(c.TaskComponentUId);
        if (!_held.TryGetValue(c.TaskComponentUId, out var task) || task.Kind.Name != "cyclic task" || task.Files.IsEmpty)
            return Done(failure, "holds no such task");
        if (c.ProgramExecutionOrders.Length < c.ProgramNames.Length)
            return Done(failure, "an order is missing");
        var orders = c.ProgramExecutionOrders[..c.ProgramNames.Length];
        var links = ReadLinks(task);
        WriteLinks(task, links.Concat(c.ProgramNames.Select((name, i) => new ProgramLink(name, orders[i]))));
        return Done(LinkProgramsToTaskResult.AsSuccess(c.TaskComponentUId, orders, c.ProgramNames),
            $"{task.Name} has {links.Count + c.ProgramNames.Length} link(s)");
    }

    private Outcome<UnlinkProgramFromTaskResult> Unlink(UnlinkProgramFromTaskCommand c)
    {
        if (!_held.TryGetValue(c.TaskComponentUId, out var task) || task.Kind.Name != "cyclic task" || task.Files.IsEmpty)
            return Done(UnlinkProgramFromTaskResult.AsFailure(), "holds no such task");
        var links = ReadLinks(task);
        var link = links.FirstOrDefault(link => link.Order == c.ProgramExecutionOrder && link.ProgramName == c.ProgramName);
        if (link is null)
            return Done(UnlinkProgramFromTaskResult.AsFailure(), $"{task.Name} has no such link");
        WriteLinks(task, links.Where(other => other != link));
        return Done(UnlinkProgramFromTaskResult.AsSuccess(), $"{task.Name} has {links.Count - 1} link(s)");
    }

    private Outcome<ResetPluginResult> Reset()
    {
        var count = _held.Count;
        _held.Clear();
        return Done(ResetPluginResult.AsSuccess(), $"{count} component(s) forgotten");
    }

    private Outcome<LinkToDeviceResult> LinkToDevice(LinkToDeviceCommand c)
    {
        if (!_held.TryGetValue(c.SlaveDeviceComponentUId, out var slave) || slave.Files.IsEmpty
            || slave.Kind.Name is not ("Modbus TCP slave device" or "Modbus serial slave"))
            return Done(LinkToDeviceResult.AsFailure(), "holds no such slave device");
        var tags = (c.TagMap ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var lines = ComponentFile.Set(ComponentFile.Read(slave.Files[0]), "configurator", [c.ConfiguratorDeviceUId.ToString()]);
        ComponentFile.Write(slave.Files[0], ComponentFile.Set(lines, "tag", tags));
        return Done(LinkToDeviceResult.AsSuccess(), $"{tags.Length} tag(s) in {slave.Files[0]}");
    }

    private Task Publish(Event @event, string text)
    {
        Print($"publishes {@event.GetType().Name}: {text}");
        return _bus.Send(@event);
    }

    private Held Find(Guid componentUId) =>
        _held.TryGetValue(componentUId, out var held) ? held
            : throw new InvalidOperationException($"The plug-ins hold no component {componentUId}.");

    private Held FindWithFile(Guid componentUId) =>
        Find(componentUId) is { Files.IsEmpty: false } held && File.Exists(held.Files[0]) ? held
            : throw new InvalidOperationException($"The component {componentUId} has no file.");

    private Held FindTask(Guid taskUId) =>
        FindWithFile(taskUId) is { Kind.Name: "cyclic task" } task ? task
            : throw new InvalidOperationException($"The component {taskUId} is no cyclic task.");

    private static ProgramLink FindLink(Held task, IEnumerable<ProgramLink> links, int order) =>
        links.FirstOrDefault(link => link.Order == order)
        ?? throw new InvalidOperationException($"The task {task.Name} has no program link at {order}.");

    /// <summary>The icon of a program link: the URN of the editor of the program it names, if the plug-ins hold it.</summary>
    private string ImageOf(string programName) =>
        _held.Values.FirstOrDefault(held => held.Kind.Name == "program" && held.Name == programName)?.Urn.ToString()
        ?? string.Empty;

    private static List<ProgramLink> ReadLinks(Held task) =>
        task.Files.IsEmpty || !File.Exists(task.Files[0]) ? []
            : [.. ComponentFile.GetAll(ComponentFile.Read(task.Files[0]), "link")
                .Select(value => value.Split(' ', 2))
                .Where(parts => parts.Length == 2 && int.TryParse(parts[0], out _))
                .Select(parts => new ProgramLink(parts[1], int.Parse(parts[0])))
                .OrderBy(link => link.Order)];

    private static void WriteLinks(Held task, IEnumerable<ProgramLink> links) =>
        ComponentFile.Update(task.Files[0], "link", [.. links.OrderBy(link => link.Order).Select(link => $"{link.Order} {link.ProgramName}")]);

    /// <summary>The name the component's file holds (its file's name where it holds none); the editor's name for one without a file.</summary>
    private static string SavedName(Held held) =>
        held.Files.IsEmpty || !File.Exists(held.Files[0]) ? held.Name
            : ComponentFile.Get(ComponentFile.Read(held.Files[0]), "name") ?? Path.GetFileNameWithoutExtension(held.Files[0]);

    private static IEnumerable<string> NewFile(Held held) =>
    [
        $"# {held.Kind.Name}, kept by the stand-in of {held.Urn}",
        $"kind={held.Kind.Name}",
        $"name={held.Name}",
    ];

    /// <summary>The connection groups of a device-target component: the groups its description names.</summary>
    private static ImmutableArray<string> GroupsOf(TargetComponent? target)
    {
        if (string.IsNullOrWhiteSpace(target?.ContentSource))
            return [];
        try
        {
            return [.. (XElement.Parse(target.ContentSource).Attribute("groups")?.Value ?? string.Empty)
                .Split(' ', StringSplitOptions.RemoveEmptyEntries)];
        }
        catch (XmlException)
        {
            return [];
        }
    }

    private static string Show(ImmutableArray<string> files) => files.IsEmpty ? "(no file)" : string.Join(", ", files);

    private sealed record Kind(string Name, string? Folder, string Extension, Func<Held, ProjectComponent> Make);

    private sealed class Held(Guid uid, Urn urn, Kind kind, string name, ImmutableArray<string> files, ImmutableArray<string> groups)
    {
        public Guid UId { get; } = uid;
        public Urn Urn { get; } = urn;
        public Kind Kind { get; } = kind;

        /// <summary>The name the component's editor shows.</summary>
        public string Name { get; set; } = name;

        public ImmutableArray<string> Files { get; set; } = files;
        public ImmutableArray<string> Groups { get; } = groups;
        /// <summary>The components the plug-in took under this one (AddChildComponentCommand).</summary>
        public HashSet<Guid> Children { get; } = [];
    }
}
