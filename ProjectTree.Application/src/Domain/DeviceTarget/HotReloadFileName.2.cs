/*
 * Value object that holds the hot reload file name as a SingleFileName; equality compares that one
 * wrapped name.
 */
using System.Collections.Generic;
using AgentModel;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain.DeviceTarget
{
    internal sealed class HotReloadFileName : ValueObject<HotReloadFileName>
    {
        internal SingleFileName FileName { get; }

        internal HotReloadFileName(string fileName)
        {
            FileName = new SingleFileName(fileName);
        }

        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return FileName;
        }
    }
}
