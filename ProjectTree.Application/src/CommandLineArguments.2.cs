/*
 * Turns the raw process arguments into flags; the only flag recognised is a debug switch.
 */
using System;
using System.Linq;

namespace ProjectTree.Application;

internal class CommandLineArguments
{
    public bool IsDebug { get; }
    
    public CommandLineArguments(string[] args)
    {
        // Strips any run of leading slashes and dashes, so /debug, --debug and -DEBUG all match; a
        // null args array gives an empty list and IsDebug stays false.
        var arguments = args?.Select(item => item.TrimStart('/', '-')).ToArray() ?? [];

        IsDebug = arguments.Any(item => string.Equals(item, "debug", StringComparison.InvariantCultureIgnoreCase));
    }
}
