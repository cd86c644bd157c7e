/*
 * Command to reset the repository; it reports completion through a callback that receives a Result
 * of Unit.
 */
using AgentModel;
using FunctionalProgramming;
using System;
using System.Threading.Tasks;

namespace ProjectTree.Application.Messages.ProjectRepository;

internal class ResetRepository : FunctionalCommand<Unit>
{
    public ResetRepository(Func<Result<Unit>, Task> onExecuted) : base(onExecuted) { }
}
