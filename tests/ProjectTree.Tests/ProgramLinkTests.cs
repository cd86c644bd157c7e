/*
 * Linking and unlinking programs and the task editor's link events, driven through CompositionRoot
 * as the example joins it (ModuleHost, with the stand-ins of the IDE's other modules): programs
 * linked to a task are announced with their orders and come back after reopening; an unlink
 * announces the program that has no task left; a plug-in's refusal fails the link and undoes the
 * unlink in the project; the editor's linked / unlinked / reordered / valid / invalid events change
 * the project's links or reach the shell; links past the task's limit, an empty program name and a
 * program the project doesn't hold are harmless. The project's links are read through
 * CanLinkProgramsToTaskQuery (its refusal tells how many a task holds) and through unlinking, which
 * fails for a link it lacks.
 */
using System.Text.RegularExpressions;
using MessageBus;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;
using Editor = PluginsBridge.Messages.Events;

namespace ProjectTree.Tests;

public sealed class ProgramLinkTests
{
    private readonly TestProject _project = new("line");

    [Fact]
    public async Task Linked_programs_are_announced_with_their_orders_and_come_back_after_reopening()
    {
        await _project.Create();
        await Add("program", "Main", _project.Pous);
        await Add("program", "Aux", _project.Pous);
        var fast = await Add("cyclic_task", "Fast", _project.TaskManager);
        var from = _project.Host.Events.Received.Count;

        Assert.False((await _project.Link(fast, (1, "Main"), (2, "Aux")))?.IsFailure);

        Assert.Equal([("Main", 1, "Fast"), ("Aux", 2, "Fast")],
            (await Next<ProgramLinkedToTaskEvent>(2, from)).Select(e => (e.ProgramName, e.ProgramExecutionOrder, e.TaskName)));
        Assert.Equal(2, await LinkCount(fast));

        await _project.Save();
        from = await _project.Reopen();
        var links = _project.Host.Events.Received.Skip(from).OfType<ProgramLinkedToTaskEvent>().ToList();
        Assert.Equal([("Main", 1), ("Aux", 2)], links.Select(e => (e.ProgramName, e.ProgramExecutionOrder)));
        Assert.Equal(2, await LinkCount(links[0].TaskComponentUId));
        Assert.Equal(2, _project.Host.Events.Received.Skip(from).OfType<ProgramStateChangedEvent>().Count(e => e.IsActive));
        Assert.Empty(_project.Host.Errors.Errors);
    }

    [Fact]
    public async Task Unlinking_announces_the_link_and_a_program_left_without_tasks()
    {
        await _project.Create();
        var main = await Add("program", "Main", _project.Pous);
        var aux = await Add("program", "Aux", _project.Pous);
        var fast = await Add("cyclic_task", "Fast", _project.TaskManager);
        var slow = await Add("cyclic_task", "Slow", _project.TaskManager);
        Assert.False((await _project.Link(fast, (1, "Main"), (2, "Aux")))?.IsFailure);
        Assert.False((await _project.Link(slow, (1, "Main")))?.IsFailure);
        var from = _project.Host.Events.Received.Count;

        Assert.False((await Unlink(fast, 2, "Aux"))?.IsFailure);
        Assert.False((await Unlink(fast, 1, "Main"))?.IsFailure);

        Assert.Equal([("Aux", 2, "Fast"), ("Main", 1, "Fast")],
            (await Next<ProgramUnlinkedFromTaskEvent>(2, from)).Select(e => (e.ProgramName, e.ProgramExecutionOrder, e.TaskName)));
        // Main is still linked to Slow: only Aux goes inactive.
        Assert.False((await _project.Find<ProgramStateChangedEvent>(from, e => e.ProgramComponentUId == aux)).IsActive);
        await _project.Host.Events.Quiet(TimeSpan.FromMilliseconds(300));
        Assert.DoesNotContain(_project.Host.Events.Received.Skip(from), e => e is ProgramStateChangedEvent { ProgramComponentUId: var uid } && uid == main);
        Assert.Equal(0, await LinkCount(fast));
        Assert.DoesNotContain("link=", File.ReadAllText(Path.Combine(_project.Folder, "Tasks", "Fast.task")));
        Assert.Empty(_project.Host.Errors.Errors);
    }

    [Fact]
    public async Task A_plug_in_refusal_fails_the_link_and_undoes_the_unlink_in_the_project()
    {
        await _project.Create();
        await Add("program", "Main", _project.Pous);
        var fast = await Add("cyclic_task", "Fast", _project.TaskManager);
        var from = _project.Host.Events.Received.Count;

        _project.Host.Plugins.RefuseNext("LinkProgramsToTaskCommand");
        Assert.True((await _project.Link(fast, (1, "Main")))?.IsFailure);
        Assert.Equal(0, await LinkCount(fast));

        Assert.False((await _project.Link(fast, (1, "Main")))?.IsFailure);
        _project.Host.Plugins.RefuseNext("UnlinkProgramFromTaskCommand");
        Assert.True((await Unlink(fast, 1, "Main"))?.IsFailure);
        Assert.Equal(1, await LinkCount(fast));
        await _project.Host.Events.Quiet(TimeSpan.FromMilliseconds(300));
        Assert.Single(_project.Host.Events.Received.Skip(from).OfType<ProgramLinkedToTaskEvent>());
        Assert.DoesNotContain(_project.Host.Events.Received.Skip(from), e => e is ProgramUnlinkedFromTaskEvent or ProgramStateChangedEvent);
        // The project got back the very link it had: it unlinks again.
        Assert.False((await Unlink(fast, 1, "Main"))?.IsFailure);
    }

    [Fact]
    public async Task The_task_editors_link_events_change_the_projects_links_or_reach_the_shell()
    {
        await _project.Create();
        await Add("program", "Main", _project.Pous);
        var aux = await Add("program", "Aux", _project.Pous);
        var fast = await Add("cyclic_task", "Fast", _project.TaskManager);
        var from = _project.Host.Events.Received.Count;

        await _project.Host.Plugins.PublishProgramsLinkedToTask(fast, "Main", "Aux");
        Assert.Equal([("Main", 1), ("Aux", 2)], (await Next<ProgramLinkedToTaskEvent>(2, from)).Select(e => (e.ProgramName, e.ProgramExecutionOrder)));
        // The two links change places.
        await _project.Host.Plugins.PublishProgramLinkOrderChanged(fast, 1, 2);
        Assert.Equal([("Main", 1, 2), ("Aux", 2, 1)], (await Next<ProgramLinkOrderChangedEvent>(2, from)).Select(e => (e.ProgramName, e.OldOrder, e.NewOrder)));
        await _project.Host.Plugins.PublishProgramUnlinkedFromTask(fast, 1);
        var unlinked = await _project.WaitFor<ProgramUnlinkedFromTaskEvent>(from);
        Assert.Equal(("Aux", 1, "Fast"), (unlinked.ProgramName, unlinked.ProgramExecutionOrder, unlinked.TaskName));
        Assert.False((await _project.Find<ProgramStateChangedEvent>(from, e => e.ProgramComponentUId == aux)).IsActive);

        await _project.Host.Plugins.PublishProgramLinkBecameInvalid(fast, 2, "no body");
        await _project.Log.WaitFor($"[shell] link 2 (Main) of task {fast}: Fast: Main - no body");
        await _project.Host.Plugins.PublishProgramLinkBecomeValid(fast, 2);
        var valid = await _project.WaitFor<ProgramLinkBecomeValidEvent>(from);
        Assert.Equal((fast, 2, "Main"), (valid.TaskComponentUId, valid.Order, valid.ProgramName));

        // The project holds Main at its new place, and nothing else.
        Assert.Equal(1, await LinkCount(fast));
        Assert.False((await Unlink(fast, 2, "Main"))?.IsFailure);
        Assert.Empty(_project.Host.Errors.Errors);
    }

    [Fact]
    public async Task Links_past_the_limit_an_empty_program_name_and_a_program_the_project_lacks_are_harmless()
    {
        await _project.Create();
        await Add("program", "Main", _project.Pous);
        var aux = await Add("program", "Aux", _project.Pous);
        var fast = await Add("cyclic_task", "Fast", _project.TaskManager);
        Assert.False((await _project.Link(fast, (1, "Main"), (2, "Aux")))?.IsFailure);

        var refusal = Assert.IsType<CanNotAddComponentResponse>(await _project.Host.Ask<Message>(h => new CanLinkProgramsToTaskQuery(h, fast, 2)));
        Assert.EndsWith("'2'.", refusal.Message);
        Assert.True((await _project.Link(fast, (3, "Main"), (4, "Aux")))?.IsFailure);
        Assert.Equal(2, await LinkCount(fast));
        // The editor's links past the limit and its link without a program name leave the project
        // as it was; the unlink after them waits for them and finds the rest.
        await _project.Host.Plugins.PublishProgramsLinkedToTask(fast, "A", "B");
        await _project.Host.Broker.Send(new Editor.ProgramsLinkedToTaskEvent(fast, [9], [""]));
        var from = _project.Host.Events.Received.Count;
        Assert.False((await Unlink(fast, 2, "Aux"))?.IsFailure);
        Assert.Equal(1, await LinkCount(fast));
        Assert.IsType<ArgumentException>(Assert.Single(_project.Host.Errors.Errors));
        await _project.Find<ProgramStateChangedEvent>(from, e => e.ProgramComponentUId == aux);

        // A link to a program the project doesn't hold is kept as any other; the program, once added, is active.
        from = _project.Host.Events.Received.Count;
        Assert.False((await _project.Link(fast, (5, "Ghost")))?.IsFailure);
        Assert.Equal("Ghost", (await _project.WaitFor<ProgramLinkedToTaskEvent>(from)).ProgramName);
        var ghost = await Add("program", "Ghost", _project.Pous);
        Assert.True((await _project.Find<ProgramStateChangedEvent>(from, e => e.ProgramComponentUId == ghost)).IsActive);
    }

    /// <summary>Adds the component, which must succeed, and gives its UId once it was announced.</summary>
    private async Task<Guid> Add(string kind, string name, Guid parent)
    {
        var uid = await _project.Add(kind, name, parent);
        // The add's events may come after its answer: the last one is waited for, so that they don't mingle with the links' events.
        if (kind == "program")
            await _project.Find<ProgramStateChangedEvent>(0, e => e.ProgramComponentUId == uid);
        else
            await _project.Find<ComponentAddedEvent>(0, e => e.Component.UniqueId == uid);
        return uid;
    }

    private Task<RemoveComponentResult?> Unlink(Guid task, int order, string program) =>
        _project.Host.Ask<RemoveComponentResult>(h => new RemoveProgramLinkFromTaskCommand(h, task, order, program));

    /// <summary>How many program links the project holds for the task (of the target's 3): the refusal to link 3 more names them.</summary>
    private async Task<int> LinkCount(Guid task) => await _project.Host.Ask<Message>(h => new CanLinkProgramsToTaskQuery(h, task, 3)) switch
    {
        CanAddComponentResponse => 0,
        CanNotAddComponentResponse refusal => int.Parse(Regex.Matches(refusal.Message, @"'(\d+)'")[^1].Groups[1].Value),
        var other => throw new InvalidOperationException($"no answer to the link query: {other}"),
    };

    /// <summary>The first <paramref name="count"/> events of type <typeparamref name="T"/> from index <paramref name="from"/>, waiting for them.</summary>
    private async Task<List<T>> Next<T>(int count, int from) where T : Event
    {
        var found = new List<T>();
        while (found.Count < count)
        {
            found.Add(await _project.WaitFor<T>(from));
            from = _project.Host.Events.Received.ToList().IndexOf(found[^1]) + 1;
        }

        return found;
    }
}
