/*
 * Visual connector that refers to a task connector by id, with equality resting on that id alone.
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
