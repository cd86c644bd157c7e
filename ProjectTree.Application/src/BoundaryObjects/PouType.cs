/*
 * Lists the three component kinds that IAddNewPouComponentService can add.
 */
namespace ProjectTree.Application.BoundaryObjects
{
    internal enum PouType
    {
        Program,
        Function,
        FunctionBlock
    }
}
