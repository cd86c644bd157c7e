/*
 * Declares a component that can produce a snapshot of type TComponentSnapshot.
 */
namespace ProjectTree.Application.Domain
{
    public interface IComponent<out TComponentSnapshot>
    {
        TComponentSnapshot CreateSnapshot();
    }
}
