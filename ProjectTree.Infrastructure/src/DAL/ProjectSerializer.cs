/*
 * Writes the project file and reads it back (the format is in ProjectFile). Serialize writes the
 * snapshot to the file its metadata names, creating the folder when needed, and answers through
 * the command's callbacks. Deserialize reads the file and sends the sender a DeserializeResult, or
 * ProjectDeserializationFailed when the file can't be read. What went wrong goes to the error
 * agent in both cases.
 */
using System.Xml.Linq;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Messages.ProjectSerializer;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.DAL;

internal sealed class ProjectSerializer : BaseAgent
{
    private readonly IAgent<Exception> _errorHandler;

    public ProjectSerializer(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
        : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        RegisterHandler<Serialize>(Handle);
        RegisterHandler<Deserialize>(Handle);
    }

    private Task Handle(Serialize command) =>
        TryCatch(() => Write(command.Project))
            .Then(result => result.Match(
                _ => command.OnSuccess(Unit.Default),
                error => _errorHandler.Send(error).Then(command.OnFailure)));

    private Task Handle(Deserialize command) =>
        TryCatch(() => Read(command.FileName))
            .Then(result => result.Match(
                deserialized => command.Sender.Send(deserialized),
                error => _errorHandler.Send(error).Then(() => command.Sender.Send(new ProjectDeserializationFailed()))));

    /// <summary>
    /// The document is made before the file is opened, so a project that can't be written leaves
    /// the file as it was.
    /// </summary>
    private static async Task Write(ProjectSnapshot project)
    {
        var document = ProjectFile.From(project);
        Directory.CreateDirectory(project.MetaData.FileName.GetFilePath());
        await using var stream = File.Create(project.MetaData.FileName.Value);
        await document.SaveAsync(stream, SaveOptions.None, CancellationToken.None);
    }

    private static async Task<DeserializeResult> Read(string fileName)
    {
        await using var stream = File.OpenRead(fileName);
        return ProjectFile.Read(await XDocument.LoadAsync(stream, LoadOptions.None, CancellationToken.None), fileName);
    }
}
