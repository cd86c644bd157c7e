/*
 * Wraps the file names used for project writing as a FileNames value of SingleFileName items;
 * equality compares that wrapped value.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class FileNamesForProjectWriting : ValueObject<FileNamesForProjectWriting>
    {
        private FileNames Files { get; }

        internal FileNamesForProjectWriting(IEnumerable<string> files)
        {
            Files = new FileNames(files.Select(file => new SingleFileName(file)).ToFList());
        }

        /// <summary>
        /// Unwraps each SingleFileName back to its string and keeps the stored order.
        /// </summary>
        internal ImmutableArray<string> GetFileNames() => Files.Value.Select(f => f.Value).ToImmutableArray();

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return Files;
        }
    }
}
