/*
 * IsDebug is true when any argument, stripped of leading slashes and dashes, matches debug
 * case-insensitively; null args give false.
 */
using System.Linq;

namespace ProjectTree.Application;

internal class CommandLineArguments
{
    public bool IsDebug { get; }

    public CommandLineArguments(string[] args)
    {
        var options = args?.Select(item => item.TrimStart('/', '-')).ToArray() ?? [];
        IsDebug = options.Any(item => string.Equals(item, "debug", System.StringComparison.InvariantCultureIgnoreCase));
    }
}
