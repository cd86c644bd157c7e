/*
 * Declares a parameterless lookup returning an immutable list of target file names.
 */
using System.Collections.Immutable;

namespace ProjectTree.Application.ApplicationLayer
{
    public interface IFindTargetsFilenamesService
    {
        IImmutableList<string> Find();
    }
}
