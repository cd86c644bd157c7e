/*
 * Captures a Modbus slave component's state, including a port snapshot, and turns it back into a
 * ModbusSlaveComponent. Editor info, target id and port are public, while file names stay
 * internal.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	internal sealed class ModbusSlaveComponentSnapshot : NewProjectComponentSnapshot
	{
		public ComponentEditorInfo EditorInfo { get; }
		internal ComponentFileNames FileNames { get; }
		public string TargetComponentId { get; }
		public ProjectComponentPortSnapshot Port { get; }

		internal ModbusSlaveComponentSnapshot(
			Guid uniqueId,
			string name,
			ComponentEditorInfo editorInfo,
			ComponentFileNames fileNames,
			string targetComponentId,
			ProjectComponentPortSnapshot port)
			: base(
				  uniqueId,
				  name)
		{
			EditorInfo = editorInfo;
			FileNames = fileNames;
			TargetComponentId = targetComponentId;
			Port = port;
		}

		/// <summary>
		/// The port is rebuilt from its snapshot on every call, so two calls yield two separate
		/// port instances. Editor info is passed before name, matching the component constructor's
		/// order.
		/// </summary>
		public override ModbusSlaveComponent CreateComponent()
		{
			return new ModbusSlaveComponent(
				UniqueId,
				EditorInfo,
				Name,
				TargetComponentId,
				FileNames,
				Port.CreatePort());
		}
	}
}
