/*
 * Declares operations that add program, function and function-block components, the same three
 * kinds listed by PouType.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga
{
    public interface IAddNewPouComponentService
    {
        /// <summary>
        /// AddProgram takes no device id, whereas AddFunction and AddFunctionBlock both require one
        /// as their last argument; none of the three takes a parent id or plugin Urn.
        /// </summary>
        Task AddProgram(
            Guid programUId,
            ImmutableArray<string> fileNames,
            string targetComponentId,
            string instanceName);

        Task AddFunction(
            Guid functionUId,
            ImmutableArray<string> fileNames,
            string targetComponentId,
            string instanceName,
            Guid deviceUId);

        Task AddFunctionBlock(
            Guid functionBlockUId,
            ImmutableArray<string> fileNames,
            string targetComponentId,
            string instanceName,
            Guid deviceUId);
    }
}
