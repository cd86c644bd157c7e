/*
 * Keeps the data of a Modbus slave device component, which has no port, and recreates a
 * ModbusSlaveDeviceComponent from it.
 */
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain
{
	internal sealed class ModbusSlaveDeviceComponentSnapshot : NewProjectComponentSnapshot
	{
		internal ComponentEditorInfo Content { get; }
		internal ComponentFileNames FileNames { get; }
		internal string TargetComponentId { get; }

		internal ModbusSlaveDeviceComponentSnapshot(
			Guid uniqueId,
			string name,
			ComponentEditorInfo content,
			ComponentFileNames fileNames,
			string targetComponentId)
			: base(uniqueId, name)
		{
			Content = content;
			FileNames = fileNames;
			TargetComponentId = targetComponentId;
		}

		/// <summary>
		/// The component constructor takes content before name, and target id before file names.
		/// This order differs from this snapshot's constructor, so check positions when adding
		/// parameters.
		/// </summary>
		public override ModbusSlaveDeviceComponent CreateComponent()
		{
			return new ModbusSlaveDeviceComponent(
				UniqueId,
				Content,
				Name,
				TargetComponentId,
				FileNames
			);
		}
	}
}
