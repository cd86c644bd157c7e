/*
 * Declares renaming an instance; the member is internal, so only this assembly can call it.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

interface IEditableInstanceName
{
    internal bool ChangeInstanceName(string name);
}
