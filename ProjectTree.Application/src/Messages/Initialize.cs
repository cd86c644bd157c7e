/*
 * Carries the manifest file path, the authors and an OnInitialized callback that returns a Task,
 * so a handler can invoke and await it; the marker interface tags it as a proxy message.
 */
using AgentModel.Messages;
using System;
using System.Threading.Tasks;

namespace ProjectTree.Application.Messages;

public sealed class Initialize : IFortProxyMessage
{
    public Initialize(string fortManifestFilePath, string authors, Func<Task> onInitialized)
    {
        FortManifestFilePath = fortManifestFilePath;
        Authors = authors;
        OnInitialized = onInitialized;
    }

    public string FortManifestFilePath { get; }
    public string Authors { get; }

    public Func<Task> OnInitialized { get; }
}
