/*
 * Carries everything deserialized for one device: its own component, target identity and version,
 * the chosen modification name, communication components, the task manager, program units and
 * connection settings. The constructor copies each argument into a get-only property and checks
 * none of them, so null values pass through unchanged.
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
        public FList<DeserializedProjectComponentData> Communications { get; }
        public DeserializedProjectComponentData TaskManager { get; }
        /// <summary>
        /// Unlike Communications, each program entry keeps its component together with the POU type
        /// it was read as.
        /// </summary>
        public FList<DeserializedPouComponentData> Programs { get; }
        public DeserializedProjectComponentData ConnectionSettings { get; }

        public DeserializedDeviceData(
            DeserializedProjectComponentData componentData,
            string targetUniqueId,
            string targetVersion,
            string modificationName,
            FList<DeserializedProjectComponentData> communications,
            DeserializedProjectComponentData taskManager,
            FList<DeserializedPouComponentData> programs,
            DeserializedProjectComponentData connectionSettings)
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
