/*
 * Visual connector for the task manager that refers to one task connector id; equality depends on
 * that id alone.
 */
using System.Collections.Generic;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class TaskManagerVisualConnector : BaseVisualConnector
    {
        internal string TaskConnectorId { get; }

        internal TaskManagerVisualConnector(string taskConnectorId)
        {
            TaskConnectorId = taskConnectorId;
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return TaskConnectorId;
        }
    }
}
