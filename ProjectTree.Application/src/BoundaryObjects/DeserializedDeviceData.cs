/*
 * Plain data for a device read from a project. It holds the root component data, the target id and
 * version, the chosen modification name, and the component data for communications, the task
 * manager, programs and connection settings. The constructor stores every argument as given, with
 * no validation.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.BoundaryObjects
{
    internal sealed class DeserializedDeviceData
    {
        public DeserializedProjectComponentData ComponentData { get; }

        public string TargetUniqueId { get; }

        public string TargetVersion { get; }

        public string ModificationName { get; }


        /// <summary>
        /// Communication and program components come as lists, while the task manager and
        /// connection settings are single entries.
        /// </summary>
        public FList<DeserializedProjectComponentData> Communications { get; }

        public DeserializedProjectComponentData TaskManager { get; }

        public FList<DeserializedProjectComponentData> Programs { get; }

        public DeserializedProjectComponentData ConnectionSettings { get; }

        public DeserializedDeviceData(
            DeserializedProjectComponentData componentData,
            string targetUniqueId,
            string targetVersion,
            string modificationName,
            FList<DeserializedProjectComponentData> communications,
            DeserializedProjectComponentData taskManager,
            FList<DeserializedProjectComponentData> programs,
            DeserializedProjectComponentData connectionSettings
        )
        {
            ComponentData = componentData;
            ModificationName = modificationName;
            Communications = communications;
            TaskManager = taskManager;
            Programs = programs;
            TargetUniqueId = targetUniqueId;
            TargetVersion = targetVersion;
            ConnectionSettings = connectionSettings;
        }
    }
}
