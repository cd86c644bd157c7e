// ProjectTree message contract: the command that asks the module to open a project file.
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public sealed class OpenProjectFromFileCommand : Command
{
    public OpenProjectFromFileCommand(ReturnAddressHeader<OpenProjectFromFileResult> header, string fileName, Version altaIdeVersion)
    {
        Header = header;
        FileName = fileName;
        AltaIdeVersion = altaIdeVersion;
    }

    public ReturnAddressHeader<OpenProjectFromFileResult> Header { get; }
    public string FileName { get; }
    public Version AltaIdeVersion { get; }
}
