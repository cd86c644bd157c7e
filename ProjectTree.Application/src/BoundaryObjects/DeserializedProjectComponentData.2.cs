/*
 * Describes one deserialized project component as a tree node: its target component id, its file
 * names, the editor plugin URN and its child components.
 */
using FunctionalProgramming;
using UniformResourceName;

namespace ProjectTree.Application.BoundaryObjects
{
    internal class DeserializedProjectComponentData
    {
        internal DeserializedProjectComponentData(string targetComponentId, FList<string> fileNames, string editorPluginName, FList<DeserializedProjectComponentData> children)
        {
            TargetComponentId = targetComponentId;
            FileNames = fileNames;
            // A name that already parses as a full URN is kept as parsed; any other name becomes
            // the namespace-specific part of a new URN.
            PluginUrn = Urn.TryParse(editorPluginName, out var resultUrn) ? resultUrn : Urn.FromNss(editorPluginName);
            Children = children;
        }

        internal string TargetComponentId { get; }
        internal FList<string> FileNames { get; }
        internal Urn PluginUrn { get; }
        public FList<DeserializedProjectComponentData> Children { get; }
    }
}
