/*
 * The rules of the Project aggregate that the jobs rest on, driven through Project.Execute and its
 * snapshots: one device at most, the per-kind limits the device target gives the ports, component
 * name intersections, program links and their order, and the snapshot round trip. The project is
 * put together the way the create-new-project saga does it, from a small device target whose task
 * manager takes two cyclic tasks and whose tasks take three program links each.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Exceptions;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Domain.Project.Commands;
using UniformResourceName;
using static FunctionalProgramming.Prelude;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;
using Project = ProjectTree.Application.Domain.Project.Project;
using TargetComponent = ProjectTree.Application.Domain.DeviceTarget.Component;

namespace ProjectTree.Tests;

public sealed class ProjectAggregateTests
{
    /// <summary>
    /// A part named "plc" carries the POU and task-manager connectors, "cyclic_task" carries the
    /// program-link connector, and "program" carries none. The groups map each connector's group
    /// name ("pous", "tasks") to the part it accepts. The POU connector has no calculation
    /// strategy, while the other two are limited by CountCalculationStrategy.
    /// </summary>
    private readonly DeviceTarget _target = new(
        new Metadata("plc-target", "PLC", "maker", "1.0"),
        FList.CreateRange(
            Part("plc",
                new VarConnector("pou", "", true, "pous", None, "POU"),
                new VarConnector("tasks", "", true, "tasks", Some<BaseCalculationStrategy>(new CountCalculationStrategy(2)), "Tasks")),
            Part("cyclic_task",
                new VarConnector("links", "", true, "programs", Some<BaseCalculationStrategy>(new CountCalculationStrategy(3)), "Programs")),
            Part("program")),
        "plc.zip",
        FList.CreateRange(new Group("pous", ["program"], []), new Group("tasks", ["cyclic_task"], [])),
        FList.CreateRange<BaseVisualConnector>(new PouVisualConnector("pou"), new TaskManagerVisualConnector("tasks")),
        FList<Modification>.Empty,
        new FileNamesForProjectWriting(["project.bin"]),
        new HotReloadFileName("hot.bin"));

    /// <summary>
    /// One port service is shared by the POU, task-manager and task builders below, so every port
    /// in a project is made the same way from the target's connectors.
    /// </summary>
    private readonly CreatePortService _ports = new();
    /// <summary>
    /// Fixed UIds let Device() and NewProject() agree with each other: the POU and task manager are
    /// added under _deviceUId, and CanAddComponent queries name _taskManagerUId.
    /// </summary>
    private readonly Guid _deviceUId = Guid.NewGuid();
    private readonly Guid _taskManagerUId = Guid.NewGuid();

    [Fact]
    public void A_project_holds_one_device_at_most()
    {
        var project = EmptyProject();

        // The storage paths come from the device's file name "/p/Device/plc.dev", which is why
        // "Device" appears in them.
        project.Execute(new AddDevice(Device()));

        Assert.Collection(project.TakeRecordedEvents(),
            e => Assert.IsType<DeviceAdded>(e),
            e => Assert.Contains("Device", Assert.IsType<ComponentStoragePathsChanged>(e).StoragePaths));
        // Device() builds the same component with the same UId, but the refusal here is the
        // one-device rule, shown by InvalidOperationException rather than by a result.
        Assert.Throws<InvalidOperationException>(() => project.Execute(new AddDevice(Device())));
    }

    [Fact]
    public void The_target_limits_tasks_per_task_manager_and_program_links_per_task()
    {
        var project = NewProject();
        var first = Task("Fast");

        // The task manager starts empty, so the first check passes; after Fast and Slow it holds
        // the two that CountCalculationStrategy(2) allows.
        Assert.True(IsSuccess(project.CanAddComponent(_taskManagerUId, "cyclic_task")));
        project.Execute(new AddTask(first));
        project.Execute(new AddTask(Task("Slow")));

        var refused = Failure(project.CanAddComponent(_taskManagerUId, "cyclic_task"));
        Assert.IsType<CanNotAddComponentException>(refused);
        // The refusal names the part by its display name, which Part gives as "Cyclic task" only
        // for that id.
        Assert.Contains("'Cyclic task'", refused.Message);
        // Execute enforces the same limit as CanAddComponent but throws instead of returning a
        // failure.
        Assert.Throws<InvalidOperationException>(() => project.Execute(new AddTask(Task("Third"))));

        // The count is how many links would be added: 0 held + 3 fits the limit of 3, 0 + 4 does
        // not, and after linking A, B and C even 1 more is refused.
        Assert.True(IsSuccess(project.CanLinkProgramsToTask(first.UniqueId, 3)));
        Assert.IsType<CanNotAddComponentException>(Failure(project.CanLinkProgramsToTask(first.UniqueId, 4)));
        project.Execute(new LinkProgramsToTask(first.UniqueId, FList.CreateRange(Link("A", 1), Link("B", 2), Link("C", 3))));
        Assert.Contains("'3'", Failure(project.CanLinkProgramsToTask(first.UniqueId, 1)).Message);
    }

    [Fact]
    public void Names_that_intersect_are_found_and_file_renames_onto_them_are_refused()
    {
        var project = NewProject();
        var task = Task("Main");
        var program = Program("main");
        var other = Program("Aux");
        project.Execute(new AddTask(task));
        project.Execute(new AddProgram(program));
        project.Execute(new AddProgram(other));
        // The setup's events are drained here so that the single ComponentRenamed below is the
        // only event recorded.
        project.TakeRecordedEvents();

        // The task "Main" and the program "main" differ only in case, so they count as
        // intersecting; "Aux" clashes with nothing.
        Assert.Equal(new[] { task.UniqueId, program.UniqueId }.Order(), project.FindComponentsWithIntersectingNames().Order());

        // Moving Aux's file to main.st would rename it "main", onto the task and program above, so
        // the change is refused.
        Assert.Throws<ComponentNameIntersectionException>(() =>
            project.Execute(new ChangeComponentFileNames(other.UniqueId, ComponentFileNames.From(["/p/Programs/main.st"]))));
        project.Execute(new ChangeComponentFileNames(other.UniqueId, ComponentFileNames.From(["/p/Programs/Pump.st"])));

        Assert.IsType<ComponentRenamed>(Assert.Single(project.TakeRecordedEvents()));
        // The component name follows the new file name without its extension: "Pump.st" gives
        // "Pump".
        Assert.Equal("Pump", project.FindComponentFileNamesBy(other.UniqueId).ComponentName);
    }

    [Fact]
    public void Program_links_keep_their_order_and_report_programs_left_without_a_task()
    {
        var project = NewProject();
        var task = Task("Fast");
        var main = Program("Main");
        project.Execute(new AddTask(task));
        project.Execute(new AddProgram(main));
        project.TakeRecordedEvents();

        // Aux is not in the project yet, but the link to it is still recorded, and the events keep
        // the order of the given links.
        project.Execute(new LinkProgramsToTask(task.UniqueId, FList.CreateRange(Link("Main", 1), Link("Aux", 2))));
        Assert.Equal([Link("Main", 1), Link("Aux", 2)], project.TakeRecordedEvents().Cast<ProgramLinkedToTask>().Select(e => e.Link));

        project.Execute(new AddProgram(Program("Aux")));
        // The program added after its link knows at once that a task already links to it by name.
        Assert.True(Assert.IsType<ProgramAdded>(Assert.Single(project.TakeRecordedEvents())).HasLinksFromTasks);

        // The order update matches the program name ignoring case; the old order is then gone.
        project.Execute(new UpdateProgramLinkOrder(task.UniqueId, "MAIN", 1, 3));
        // After the move from order 1 to 3, no link has order 1, so unlinking it throws.
        Assert.Throws<InvalidOperationException>(() => project.Execute(new UnlinkProgramFromTask(task.UniqueId, Link("Main", 1))));

        project.Execute(new UnlinkProgramFromTask(task.UniqueId, Link("Main", 3)));
        var events = project.TakeRecordedEvents();
        // Main's only link is gone, so Main is reported as left without tasks as well; Aux's link
        // at 2 does not count for it.
        Assert.Contains(events, e => e is ProgramUnLinkedFromTask);
        Assert.Equal(main.UniqueId, Assert.Single(events.OfType<ProgramUnlinkedFromAllTasks>()).ProgramComponentUId);
    }

    [Fact]
    public void A_project_restored_from_its_snapshot_keeps_its_tree_links_and_limits()
    {
        var project = NewProject();
        var task = Task("Fast");
        var main = Program("Main");
        project.Execute(new AddTask(task));
        project.Execute(new AddTask(Task("Slow")));
        project.Execute(new AddProgram(main));
        project.Execute(new LinkProgramsToTask(task.UniqueId, FList.CreateRange(Link("Main", 1))));

        // The restored project is built only from the snapshot, so every assertion below tests
        // what the snapshot carries.
        var restored = new Project(project.CreateSnapshot());

        Assert.Equal(project.UniqueId, restored.UniqueId);
        // Both trees are sorted by ComponentUId, so the comparison does not depend on the order
        // Build returns them in.
        Assert.Equal(project.Build().OrderBy(c => c.ComponentUId), restored.Build().OrderBy(c => c.ComponentUId));
        Assert.Equal(project.FindComponentFileNamesBy(main.UniqueId), restored.FindComponentFileNamesBy(main.UniqueId));
        // Fast and Slow still fill the task manager. Fast holds one link, so 1 + 2 links fits the
        // limit of 3 and 1 + 3 does not.
        Assert.False(IsSuccess(restored.CanAddComponent(_taskManagerUId, "cyclic_task")));
        Assert.True(IsSuccess(restored.CanLinkProgramsToTask(task.UniqueId, 2)));
        Assert.False(IsSuccess(restored.CanLinkProgramsToTask(task.UniqueId, 3)));
        Assert.Throws<InvalidOperationException>(() => restored.Execute(new AddDevice(Device())));

        // Fast's link is Main's only one, so the restored project also reports Main as left
        // without tasks.
        restored.Execute(new UnlinkProgramFromTask(task.UniqueId, Link("Main", 1)));
        Assert.Single(restored.TakeRecordedEvents().OfType<ProgramUnlinkedFromAllTasks>());
    }

    /// <summary>
    /// Each part takes its id as its name and as the stem of its editor plug-in name; only
    /// "cyclic_task" gets a display name that differs from its id.
    /// </summary>
    private static TargetComponent Part(string id, params BaseConnector[] connectors) =>
        new(id, id, null, id == "cyclic_task" ? "Cyclic task" : id, "", [.. connectors], $"{id}_editor.plugin", "");

    /// <summary>
    /// This project has no device yet. Its metadata names the same target id as _target, with the
    /// project file at /p/demo.alta.
    /// </summary>
    private static Project EmptyProject() => new(
        Guid.NewGuid(),
        new MetaData(new SingleFileName("/p/demo.alta"), ["plc-target"], ["1.0"], "tests", new Version(1, 0), new Version(1, 0)),
        ["plc-target"]);

    /// <summary>
    /// This follows the create-new-project steps: the device first, then the POU and task manager
    /// added under its UId. The setup events are drained before returning.
    /// </summary>
    private Project NewProject()
    {
        var project = EmptyProject();
        project.Execute(new AddDevice(Device()));
        project.Execute(new AddPou(_deviceUId, new CreatePouComponentService(_ports).CreateByDeviceTarget(_target, Guid.NewGuid())));
        project.Execute(new AddTaskManager(_deviceUId, new CreateTaskManagerComponentService(_ports).CreateByDeviceTarget(_target, _taskManagerUId)));
        project.TakeRecordedEvents();
        return project;
    }

    private DeviceComponent Device() => new(
        _deviceUId,
        ComponentFileNames.From(["/p/Device/plc.dev"]),
        "PLC",
        "PLC 1",
        new ConnectionSettingsComponent(Guid.NewGuid(), "ConnectionSettings", ComponentFileNames.From(["/p/ConnectionSettings/plc.json"])),
        "plc",
        "mod1",
        "plc-target",
        "slot0");

    /// <summary>
    /// The task's port is made from the single connector of the "cyclic_task" part, so each task
    /// takes three program links, and its file lies at /p/Tasks/{name}.task.
    /// </summary>
    private TaskComponent Task(string name)
    {
        var target = _target.FindComponentById("cyclic_task").Unwrap();
        return new TaskComponent(
            Guid.NewGuid(),
            ProgramLinkPort.From(_ports.CreateByConnector<ProgramLink, ProgramLink>(target.Connectors.Single(), _target)),
            new ComponentEditorInfo(Urn.FromNss("cyclic_task_editor.plugin"), target.GetDisplayName()),
            name,
            target.Id,
            ComponentFileNames.From([$"/p/Tasks/{name}.task"]));
    }

    /// <summary>
    /// The program's name is also the stem of its file name, which is what the rename and
    /// intersection checks work from.
    /// </summary>
    private static ProgramComponent Program(string name) => new(
        Guid.NewGuid(),
        new ComponentEditorInfo(Urn.FromNss("program_editor.plugin"), "Program"),
        name,
        "program",
        ComponentFileNames.From([$"/p/Programs/{name}.st"]));

    private static ProgramLink Link(string program, int order) => new(program, order);

    private static bool IsSuccess(Result<Unit> result) => result.Match(_ => true, _ => false);

    /// <summary>
    /// A success fails the test with a clear message instead of giving back an exception to assert
    /// on.
    /// </summary>
    private static Exception Failure(Result<Unit> result) => result.Match(_ => throw new Xunit.Sdk.XunitException("expected a failure"), e => e);
}
