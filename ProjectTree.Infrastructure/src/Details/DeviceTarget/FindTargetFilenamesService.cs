/*
 * Gathers the paths of all .zip device target archives in a Targets folder under the user's
 * application data and under the application's base directory, listing the user folder's archives
 * first.
 */
using System.Collections.Immutable;
using ProjectTree.Application.ApplicationLayer;
using FunctionalProgramming;

namespace ProjectTree.Infrastructure.Details.DeviceTarget
{
    internal sealed class FindTargetFilenamesService : IFindTargetsFilenamesService
    {
        public IEnumerable<string> Find()
        {
            return
            Prelude.Some("Targets")
            .Map(targetsPath => new[]
            {
                Path.Combine(ProjectTree.Application.PathExtensions.UserAppDataPath, targetsPath),
                Path.Combine(AppContext.BaseDirectory, targetsPath)
            })
            .Map(directories => directories.SelectMany(GetFilesFromDirectory))
            .Unwrap();
        }

        private static IEnumerable<string> GetFilesFromDirectory(string path)
        {
            // A folder that does not exist adds no files instead of throwing, and only its top
            // level is searched.
            return Directory.Exists(path)
                           ? Directory.GetFiles(path, "*.zip").ToImmutableArray()
                           : ImmutableArray<string>.Empty;
        }
    }
}
