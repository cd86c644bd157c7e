/*
 * Immutable value describing one component while a project opens: its unique id, editor info, file
 * names and target component id, all set once in the constructor.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

readonly struct PouComponentContext
{
    public PouComponentContext(Guid componentUId, ComponentEditorInfo content, ComponentFileNames fileNames, string targetComponentId)
    {
        ComponentUId = componentUId;
        Content = content;
        FileNames = fileNames;
        TargetComponentId = targetComponentId;
    }

    internal Guid ComponentUId { get; }
    internal ComponentEditorInfo Content { get; }
    internal ComponentFileNames FileNames { get; }
    internal string TargetComponentId { get; }
}
