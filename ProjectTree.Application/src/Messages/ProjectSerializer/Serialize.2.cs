/*
 * Asks the serializer to write a project snapshot, with an optional async OnSerialized callback
 * that defaults to null.
 */
using ProjectTree.Application.Domain;

namespace ProjectTree.Application.Messages.ProjectSerializer;

internal sealed class Serialize(ProjectSnapshot project, Func<Task>? onSerialized = null)
{
    internal ProjectSnapshot Project { get; } = project;
    internal Func<Task>? OnSerialized { get; } = onSerialized;
}
