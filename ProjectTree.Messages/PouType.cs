// ProjectTree message contract: the kind of a program organisation unit.
namespace ProjectTree.Messages;

public enum PouType
{
    Program,
    Function,
    FunctionBlock
}
