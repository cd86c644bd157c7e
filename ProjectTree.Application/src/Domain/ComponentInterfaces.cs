/*
 * Pairs components with their snapshots both ways and marks which components can be renamed or
 * saved to files.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

public interface IComponentSnapshot<out TComponent>
{
    TComponent CreateComponent();
}

public interface IComponent<out TComponentSnapshot>
{
    TComponentSnapshot CreateSnapshot();
}

interface IEditableInstanceName
{
    internal FList<AgentModel.DomainEvent> ChangeInstanceName(string name);
}

interface ISavableComponent
{
    internal ComponentFileNames FileNames { get; }
    /// <summary>
    /// Returns the domain events that the change raises.
    /// </summary>
    FList<AgentModel.DomainEvent> ChangeFileNames(ComponentFileNames fileNames);
}
