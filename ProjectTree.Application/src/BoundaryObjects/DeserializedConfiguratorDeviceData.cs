/*
 * Plain data read for a configurator device: its file names and the URN of its editor, stored as
 * given without checks.
 */
using FunctionalProgramming;
using UniformResourceName;

namespace ProjectTree.Application.BoundaryObjects
{
    public class DeserializedConfiguratorDeviceData
    {
        public FList<string> FileNames { get; }

        public Urn EditorUrn { get; }

        public DeserializedConfiguratorDeviceData(FList<string> fileNames, Urn editorUrn)
        {
            FileNames = fileNames;
            EditorUrn = editorUrn;
        }
    }
}
