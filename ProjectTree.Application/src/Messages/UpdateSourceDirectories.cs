/*
 * A command carrying source directory paths and the project directory path. Its onSuccess
 * callback, which receives Unit, and its onFailure callback are handed to the Command base, and
 * the type is also tagged as a proxy message.
 */
using AgentModel;
using FunctionalProgramming;
using System;
using System.Collections.Immutable;

using System.Threading.Tasks;

namespace ProjectTree.Application.Messages;

public sealed class UpdateSourceDirectories : Command<Unit>, IFortProxyMessage
{
    public UpdateSourceDirectories(ImmutableArray<string> directoryPaths, string projectDirectoryPath, Func<Unit, Task> onSuccess, Func<Task> onFailure) : base(onSuccess, onFailure)
    {
        DirectoryPaths = directoryPaths;
        ProjectDirectoryPath = projectDirectoryPath;
    }

    public string ProjectDirectoryPath { get; }
    public ImmutableArray<string> DirectoryPaths { get; }
}
