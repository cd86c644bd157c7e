/*
 * Domain event carrying a set of component storage paths together with the project directory path.
 */
using AgentModel;
using System.Collections.Immutable;

namespace ProjectTree.Application.Domain.Events
{
    internal sealed class ComponentStoragePathsChanged : DomainEvent
    {
        public string ProjectDirectoryPath { get; }

        public ImmutableArray<string> StoragePaths { get; }

        /// <summary>
        /// The paths come first and the directory second, which is the reverse of the property
        /// order above.
        /// </summary>
        public ComponentStoragePathsChanged(ImmutableArray<string> storagePaths, string projectDirectoryPath)
        {
            StoragePaths = storagePaths;
            ProjectDirectoryPath = projectDirectoryPath;
        }
    }

}
