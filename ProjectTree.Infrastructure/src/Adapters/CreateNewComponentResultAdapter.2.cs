/*
 * Builds a callback that turns a create-component command result into the matching add operation.
 * Handle captures the request context and returns a function; when that function gets a result,
 * the created component is sent by its concrete type to one of four add services, while the branch
 * given only a Guid publishes ComponentNotAddedEvent on the bus. Header completion and error
 * reporting wrap both branches.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using PluginsBridge.Messages;
using ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;
using ProjectTree.Messages.Events;
using UniformResourceName;

using static FunctionalProgramming.Prelude;

namespace ProjectTree.Infrastructure.Adapters;

internal sealed class CreateNewComponentResultAdapter : ICreateNewComponentResultAdapter
{
    private readonly IMessageBus _messageBus;
    private readonly IAddNewPouComponentService _addNewPouComponentService;
    private readonly IAddNewTaskComponentService _addNewTaskComponentService;
    private readonly IAddNewCommunicationComponentService _addNewCommunicationComponentService;
    private readonly IAddNewCommunicationInterfaceService _addNewCommunicationInterfaceService;
    /// <summary>
    /// Receives the exceptions that MatchError pulls out of the wrapped work.
    /// </summary>
    private readonly IAgent<Exception> _errorHandler;

    /// <summary>
    /// All six dependencies are stored as given; Handle picks among the four add services per
    /// component type.
    /// </summary>
    public CreateNewComponentResultAdapter(IMessageBus messageBus,
                                       IAddNewPouComponentService addNewPouComponentService, 
                                       IAgent<Exception> errorHandler,
                                       IAddNewTaskComponentService addNewTaskComponentService,
                                       IAddNewCommunicationComponentService addNewCommunicationComponentService,
                                       IAddNewCommunicationInterfaceService addNewCommunicationInterfaceService
    )
    {
        _messageBus = messageBus;
        _addNewPouComponentService = addNewPouComponentService;
        _errorHandler = errorHandler;
        _addNewTaskComponentService = addNewTaskComponentService;
        _addNewCommunicationComponentService = addNewCommunicationComponentService;
        _addNewCommunicationInterfaceService = addNewCommunicationInterfaceService;
    }
    
    /// <summary>
    /// Nothing runs here; the returned delegate captures these arguments and, each time it gets a
    /// result, runs the dispatch inside TryCatch, calls header.Complete through Finally, and passes
    /// any captured exception to the error handler.
    /// </summary>
    public Func<CommandResults.CreateComponentResult, Task> Handle(string targetComponentId, string instanceName, Guid parentComponentUId, Guid deviceComponentUId, Urn pluginUrn, CompletionHeader header)
    {
        // The switch tests the concrete type: function blocks, functions and programs go to the
        // POU service, cyclic tasks to the task service, Modbus master, slave and slave device to
        // the communication component service, TCP server and UART to the communication interface
        // service. Functions and function blocks also get the device id, programs get no parent,
        // device or plugin, cyclic tasks get parent and plugin but no device; any other type
        // throws NotSupportedException inside TryCatch.
        return result => TryCatch(
             async () => await result.Handle((component, fileNames) => component switch
                {
                    FunctionBlockComponent => _addNewPouComponentService.AddFunctionBlock(component.UniqueId, fileNames, targetComponentId, instanceName, deviceComponentUId),
                    FunctionComponent => _addNewPouComponentService.AddFunction(component.UniqueId, fileNames, targetComponentId, instanceName, deviceComponentUId),
                    ProgramComponent => _addNewPouComponentService.AddProgram(component.UniqueId, fileNames, targetComponentId, instanceName),
                    CyclicTaskComponent => _addNewTaskComponentService.AddCyclicTask(component.UniqueId, fileNames, targetComponentId, instanceName, parentComponentUId, pluginUrn),
                    ModbusMasterComponent => _addNewCommunicationComponentService.AddModbusMaster(component.UniqueId, fileNames, targetComponentId, instanceName, parentComponentUId, deviceComponentUId, pluginUrn),
                    ModbusSlaveComponent => _addNewCommunicationComponentService.AddModbusSlave(component.UniqueId, fileNames, targetComponentId, instanceName, parentComponentUId, deviceComponentUId, pluginUrn),
                    ModbusSlaveDeviceComponent => _addNewCommunicationComponentService.AddModbusSlaveDevice(component.UniqueId, fileNames, targetComponentId, instanceName, parentComponentUId, deviceComponentUId, pluginUrn),
                    TcpServerComponent => _addNewCommunicationInterfaceService.AddTcpServer(component.UniqueId, fileNames, targetComponentId, instanceName, parentComponentUId, deviceComponentUId, pluginUrn),
                    UartComponent => _addNewCommunicationInterfaceService.AddUartInterface(component.UniqueId, fileNames, targetComponentId, instanceName, parentComponentUId, deviceComponentUId, pluginUrn),
                    _ => throw new NotSupportedException()
                },
               guid => _messageBus.Send(new ComponentNotAddedEvent(guid)))
             ).Finally(header.Complete).MatchError(exception => _errorHandler.Send(exception));
    }
}
