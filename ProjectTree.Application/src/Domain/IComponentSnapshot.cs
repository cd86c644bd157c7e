/*
 * Declares a snapshot that can rebuild its component, the reverse of IComponent.
 */
namespace ProjectTree.Application.Domain
{
    public interface IComponentSnapshot<out TComponent>
    {
        TComponent CreateComponent();
    }
}
