/*
 * Stands in for the IDE's builder (the ProjectBuilding module). A project's revision is a hash of
 * its components (UId and plug-in URN) and of the content of their files, as the editor plug-ins
 * keep them, so saving a change in any component gives a new revision. A build writes, into a
 * folder named after the project's UId under the system's temp folder, one output file for each
 * file the device target lists for writing to the device (read from the target's archive in the
 * targets folder): each holds the project, target and revision, then every component with the
 * lines of its files. A component whose file holds the error marker fails the build; the folder
 * then holds errors.txt instead.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using ProjectBuilding.Messages;
using ProjectBuilding.Messages.CommandResults;
using ProjectBuilding.Messages.Commands;
using PluginsBridge.Messages;
using TargetParser;

namespace Modules;

public sealed class ProjectBuilder : StandInEndPoint
{
    private readonly EditorPlugins _plugins;
    private readonly string _targetsFolder;
    private readonly string _buildsFolder = Path.Combine(Path.GetTempPath(), "ProjectTree.Builds");

    /// <param name="plugins">The plug-ins that keep the components' files.</param>
    /// <param name="targetsFolder">Where the device target archives are; the program's Targets folder when null.</param>
    public ProjectBuilder(EditorPlugins plugins, string? targetsFolder, TextWriter? log)
        : base("builder", log, "ProjectBuilding.Messages.Commands")
    {
        _plugins = plugins ?? throw new ArgumentNullException(nameof(plugins));
        _targetsFolder = targetsFolder ?? Path.Combine(AppContext.BaseDirectory, "Targets");
        Take<GenerateProjectRevisionCommand>(c => c.Header.ResultChannel.Send(Answer(c,
            $"revision of {c.Components.Length} component(s)", GenerateProjectRevisionResult.AsFailure(), () =>
            {
                var revision = Revision(c.Components);
                return Done(GenerateProjectRevisionResult.AsSuccess(revision), revision);
            })));
        Take<BuildProjectCommand>(Handle);
    }

    private Task Handle(BuildProjectCommand c)
    {
        var folder = Path.Combine(_buildsFolder, c.ProjectUId.ToString("N"));
        return c.Header.ResultChannel.Send(Answer(c,
            $"build {c.ProjectFileName} ({c.Components.Length} component(s), revision {c.Revision}) for {c.TargetUId} {c.TargetVersion}",
            BuildProjectResult.AsFailure(folder), () => Build(c, folder)));
    }

    private string Revision(IEnumerable<ProjectComponent> components)
    {
        var text = new StringBuilder();
        foreach (var component in components.OrderBy(component => component.UniqueId))
        {
            text.Append(component.UniqueId).Append(' ').Append(component.PluginUrn).Append('\n');
            foreach (var file in _plugins.FilesOf(component.UniqueId))
                text.Append(File.Exists(file) ? File.ReadAllText(file) : "(missing)").Append('\n');
        }

        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text.ToString())))[..16];
    }

    private Outcome<BuildProjectResult> Build(BuildProjectCommand c, string folder)
    {
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        Directory.CreateDirectory(folder);
        var faulty = c.Components
            .Select(component => (component, files: _plugins.FilesOf(component.ComponentUId)))
            .Where(built => built.files.Any(ComponentFile.HasError))
            .Select(built => $"{built.component.TargetComponentId} {built.component.ComponentUId}: error in {string.Join(", ", built.files)}")
            .ToList();
        if (faulty.Count != 0)
        {
            File.WriteAllLines(Path.Combine(folder, "errors.txt"), faulty);
            return Done(BuildProjectResult.AsFailure(folder), $"{faulty.Count} component(s) with errors, see {folder}");
        }

        if (WritingFileNames(c.TargetUId, c.TargetVersion) is not { } outputs)
            return Done(BuildProjectResult.AsFailure(folder), $"no target {c.TargetUId} {c.TargetVersion} in {_targetsFolder}");
        var content = Output(c);
        foreach (var output in outputs)
            ComponentFile.Write(Path.Combine(folder, output), [$"# {output}", .. content]);
        return Done(BuildProjectResult.AsSuccess(folder), $"{string.Join(", ", outputs)} in {folder}");
    }

    private IEnumerable<string> Output(BuildProjectCommand c)
    {
        yield return $"project={c.ProjectUId}";
        yield return $"target={c.TargetUId} {c.TargetVersion}";
        yield return $"revision={c.Revision}";
        foreach (var component in c.Components)
        {
            yield return $"component={component.ComponentUId} {component.TargetComponentId} {component.PluginUrn} " +
                         $"parent={component.ParentComponentUId?.ToString() ?? "-"} connector={component.VisualConnectorId ?? "-"}";
            foreach (var file in _plugins.FilesOf(component.ComponentUId).Where(File.Exists))
                foreach (var line in File.ReadLines(file))
                    yield return "  " + line;
        }
    }

    /// <summary>The files the target lists for writing to the device; null when no archive holds the target.</summary>
    private IReadOnlyList<string>? WritingFileNames(string targetUId, string targetVersion)
    {
        if (!Directory.Exists(_targetsFolder))
            return null;
        foreach (var path in Directory.GetFiles(_targetsFolder, "*.zip").Order(StringComparer.Ordinal))
        {
            try
            {
                using var archive = ZipFile.OpenRead(path);
                if (archive.GetEntry("target.xml") is not { } entry)
                    continue;
                using var description = entry.Open();
                var target = new Parser().Parse(description);
                if (target.Id == targetUId && target.Version == targetVersion)
                    return target.ProjectWritingFiles;
            }
            catch (Exception exception) when (exception is InvalidDataException or System.Xml.XmlException)
            {
                Print($"{path} is no device target: {exception.Message}");
            }
        }

        return null;
    }
}
