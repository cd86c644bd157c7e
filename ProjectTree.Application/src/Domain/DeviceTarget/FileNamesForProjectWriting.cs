/*
 * Holds the file names used when writing a project. Each string is wrapped as a SingleFileName
 * inside a FileNames value, so equality delegates to FileNames.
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
        /// Unwraps the stored names back to plain strings, keeping the order the constructor
        /// received them in.
        /// </summary>
        internal ImmutableArray<string> GetFileNames()
        {
            return Files.Value.Select(f => f.Value).ToImmutableArray();
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return Files;
        }
    }
}
