/*
 * Lists the full paths of files matching *.zip directly inside the Targets folder under the user
 * app-data path, or an empty list when that folder does not exist.
 */
using System.Collections.Immutable;
using System.IO;
using ProjectTree.Application;
using ProjectTree.Application.ApplicationLayer;

namespace ProjectTree.Infrastructure.Details.DeviceTarget;

internal sealed class FindTargetFilenamesService : IFindTargetsFilenamesService
{
    public IImmutableList<string> Find()
    {
        var path = Path.Combine(PathExtensions.UserAppDataPath, "Targets");
        return
           Directory.Exists(path)
               ? Directory.GetFiles(path, "*.zip")
                          .ToImmutableArray()
               : ImmutableArray<string>.Empty;
    }
}
