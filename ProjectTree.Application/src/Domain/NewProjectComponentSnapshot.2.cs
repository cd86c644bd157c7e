/*
 * Base for component snapshots: it holds the unique id and name, and each subclass overrides
 * CreateComponent to rebuild its own component type.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	public abstract class NewProjectComponentSnapshot : IComponentSnapshot<NewProjectComponent>
	{
		public Guid UniqueId { get; }
		public string Name { get; }

		protected NewProjectComponentSnapshot(
			Guid uniqueId,
			string name)
		{
			UniqueId = uniqueId;
			Name = name;
		}

		public abstract NewProjectComponent CreateComponent();
	}
}
