/*
 * Tree node of component data read from a project, holding the target component id, its file
 * names, the editor plugin URN and its child nodes.
 */
using FunctionalProgramming;
using UniformResourceName;

namespace ProjectTree.Application.BoundaryObjects
{
    internal class DeserializedProjectComponentData
    {
        internal string TargetComponentId { get; }
        internal FList<string> FileNames { get; }
        internal Urn PluginUrn { get; }
        public FList<DeserializedProjectComponentData> Children { get; }

        internal DeserializedProjectComponentData(
            string targetComponentId,
            FList<string> fileNames,
            string editorPluginName,
            FList<DeserializedProjectComponentData> children
        )
        {
            TargetComponentId = targetComponentId;
            FileNames = fileNames;
            // A name that parses as a full URN is kept as is. Any other name is passed to
            // Urn.FromNss, so every node ends up with a Urn.
            PluginUrn = Urn.TryParse(editorPluginName, out var urn) ? urn : Urn.FromNss(editorPluginName);
            Children = children;
        }
    }
}
