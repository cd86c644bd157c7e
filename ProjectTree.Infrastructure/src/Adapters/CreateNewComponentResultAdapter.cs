/*
 * Turns the result of creating a new component into the matching setup call and reports the
 * outcome through a trigger. On a successful result, the component's runtime type selects one of
 * four injected services. POU kinds get an orchestrator from a factory, which is started with a
 * context that carries the trigger. Task, Modbus and communication-interface kinds call a service
 * method directly and then signal the trigger here. A failed result, or an exception from a direct
 * call, signals an error on the trigger.
 */
using MessageBus;
using PluginsBridge.Messages;
using PluginsBridge.Messages.CommandResults;
using ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;
using AgentModel.Contract;
using UniformResourceName;
using FunctionalProgramming;
using ProjectTree.Application;
using System.Collections.Immutable;
using AgentModel;
using ProjectTree.Application.ApplicationLayer;

namespace ProjectTree.Infrastructure.Adapters
{
    /// <summary>
    /// Keeps no state of its own between calls, and every value a setup call needs comes in through
    /// Handle.
    /// </summary>
    internal sealed class CreateNewComponentResultAdapter : ICreateComponentResultAdapter
    {
        private readonly IMessageBus _messageBus;
        /// <summary>
        /// Unlike the other fields, this builds an orchestrator for each call, with one factory
        /// method each for function blocks, functions and programs. The orchestrator is started at
        /// once and receives the trigger through its context.
        /// </summary>
        private readonly IAddPouComponentOrchestratorFactory _addPouComponentService;
        /// <summary>
        /// Used only for cyclic task components.
        /// </summary>
        private readonly IAddNewTaskComponentService _addTaskComponentService;
        /// <summary>
        /// Handles Modbus TCP and serial masters, Modbus slaves, and slaves added to a TCP or
        /// serial master. Each call gets a CommunicationComponentData built from the same seven
        /// values.
        /// </summary>
        private readonly IAddCommunicationComponentService _addCommunicationComponentService;
        /// <summary>
        /// Handles the TCP server and the two UART kinds; the unqualified UartComponent and the
        /// serial one are separate types matched by separate arms. Of these, only the serial UART
        /// call receives the connection groups.
        /// </summary>
        private readonly IAddCommunicationInterfaceService _addCommunicationInterfaceService;

        /// <summary>
        /// Only stores the dependencies, and no service is called until Handle runs.
        /// </summary>
        public CreateNewComponentResultAdapter(
            IMessageBus messageBus,
            IAddPouComponentOrchestratorFactory addNewPouComponentService,
            IAddNewTaskComponentService addNewTaskComponentService,
            IAddCommunicationComponentService addNewCommunicationComponentService,
            IAddCommunicationInterfaceService addNewCommunicationInterfaceService)
        {
            _messageBus = messageBus;
            _addPouComponentService = addNewPouComponentService;
            _addTaskComponentService = addNewTaskComponentService;
            _addCommunicationComponentService = addNewCommunicationComponentService;
            _addCommunicationInterfaceService = addNewCommunicationInterfaceService;
        }

        /// <summary>
        /// The identifiers and the plugin URN are only passed through. POU contexts get the
        /// component's UniqueId, deviceComponentUId, targetComponentId, instanceName, fileNames and
        /// the trigger, but not parentComponentUId or pluginUrn. The direct service calls get every
        /// identifier and the URN. For those calls the outcome is reported here. For example, if
        /// AddCyclicTask returns normally, trigger.Signal() follows, and if it throws,
        /// trigger.SignalError() runs instead of the exception propagating.
        /// </summary>
        public Task Handle(
            CreateComponentResult result,
            string targetComponentId,
            string instanceName,
            Guid parentComponentUId,
            Guid deviceComponentUId,
            Urn pluginUrn,
            Trigger trigger)
        {
            // The arms are tested from top to bottom, and the first matching type wins. The { }
            // pattern rules out a null component, so null, like any type not listed, reaches the
            // last arm and throws NotSupportedException instead of signalling the trigger. Only
            // the serial UART and serial slave arms use the connection groups: they copy them into
            // a new array and build an FList from it. The second lambda handles a failed result by
            // calling SignalError without touching any service.
            return result.Handle(
                (component, fileNames,connectionGroups) => component switch
                {
                    { } when component is FunctionBlockComponent =>
                        _addPouComponentService.CreateForFunctionBlock(new AddPouComponentContext(
                            component.UniqueId,
                            deviceComponentUId,
                            targetComponentId,
                            instanceName,
                            fileNames,
                            trigger))
                    .Start(),
                    { } when component is FunctionComponent =>
                        _addPouComponentService.CreateForFunction(new AddPouComponentContext(
                            component.UniqueId,
                            deviceComponentUId,
                            targetComponentId,
                            instanceName,
                            fileNames,
                            trigger))
                    .Start(),
                    { } when component is ProgramComponent =>
                        _addPouComponentService.CreateForProgram(new AddPouComponentContext(
                            component.UniqueId,
                            deviceComponentUId,
                            targetComponentId,
                            instanceName,
                            fileNames,
                            trigger))
                        .Start(),
                    { } when component is CyclicTaskComponent =>
                        Prelude
                        .TryCatch(()=>_addTaskComponentService.AddCyclicTask(
                            component.UniqueId,
                            fileNames,
                            targetComponentId,
                            instanceName,
                            parentComponentUId,
                            pluginUrn))
                        .Match(
                            _=>trigger.Signal(),
                            _=>trigger.SignalError()),
                    { } when component is PluginsBridge.Messages.ModbusMaster.Tcp.MasterComponent =>
                        Prelude
                        .TryCatch(()=>_addCommunicationComponentService.AddModbusTcpMaster(
                            new CommunicationComponentData(
                                component.UniqueId,
                                fileNames,
                                targetComponentId,
                                instanceName,
                                parentComponentUId,
                                deviceComponentUId,
                                pluginUrn)))
                        .Match(
                            _ => trigger.Signal(),
                            _ => trigger.SignalError()),
                    { } when component is PluginsBridge.Messages.ModbusMaster.Serial.MasterComponent =>
                        Prelude
                        .TryCatch(()=>_addCommunicationComponentService.AddModbusSerialMaster(
                            new CommunicationComponentData(
                                component.UniqueId,
                                fileNames,
                                targetComponentId,
                                instanceName,
                                parentComponentUId,
                                deviceComponentUId,
                                pluginUrn)))
                        .Match(
                            _=>trigger.Signal(),
                            _=>trigger.SignalError()),
                    { } when component is ModbusSlaveComponent =>
                        Prelude
                        .TryCatch(()=>_addCommunicationComponentService.AddModbusSlave(
                            new CommunicationComponentData(
                                component.UniqueId,
                                fileNames,
                                targetComponentId,
                                instanceName,
                                parentComponentUId,
                                deviceComponentUId,
                                pluginUrn)))
                        .Match(
                            _=>trigger.Signal(),
                            _=>trigger.SignalError()),
                    { } when component is PluginsBridge.Messages.ModbusMaster.Tcp.SlaveComponent =>
                        Prelude
                        .TryCatch(()=>_addCommunicationComponentService.AddSlaveToTcpMaster(
                            new CommunicationComponentData(
                                component.UniqueId,
                                fileNames,
                                targetComponentId,
                                instanceName,
                                parentComponentUId,
                                deviceComponentUId,
                                pluginUrn)))
                        .Match(
                            _ => trigger.Signal(),
                            _ => trigger.SignalError()),
                    { } when component is TcpServerComponent =>
                        Prelude
                        .TryCatch(()=>_addCommunicationInterfaceService.AddTcpServer(
                            component.UniqueId,
                            fileNames,
                            targetComponentId,
                            instanceName,
                            parentComponentUId,
                            deviceComponentUId,
                            pluginUrn))
                        .Match(
                            _ => trigger.Signal(),
                            _ => trigger.SignalError()),
                    { } when component is UartComponent =>
                        Prelude
                        .TryCatch(()=>_addCommunicationInterfaceService.AddUartInterface(
                            component.UniqueId,
                            fileNames,
                            targetComponentId,
                            instanceName,
                            parentComponentUId,
                            deviceComponentUId,
                            pluginUrn))
                        .Match(
                            _ => trigger.Signal(),
                            _ => trigger.SignalError()),
                    { } when component is PluginsBridge.Messages.ModbusMaster.Serial.UartComponent =>
                        Prelude
                        .TryCatch(()=>_addCommunicationInterfaceService.AddSerialUartInterface(
                            component.UniqueId,
                            fileNames,
                            targetComponentId,
                            instanceName,
                            parentComponentUId,
                            deviceComponentUId,
                            pluginUrn,
                            FList.CreateRange(new ReadOnlySpan<string>(connectionGroups.AsSpan().ToArray()))))
                        .Match(
                            _ => trigger.Signal(),
                            _ => trigger.SignalError()),
                    { } when component is PluginsBridge.Messages.ModbusMaster.Serial.SlaveComponent =>
                        Prelude
                        .TryCatch(()=>_addCommunicationComponentService.AddSlaveToSerialMaster(
                            new CommunicationComponentData(
                                component.UniqueId,
                                fileNames,
                                targetComponentId,
                                instanceName,
                                parentComponentUId,
                                deviceComponentUId,
                                pluginUrn),FList.CreateRange(new ReadOnlySpan<string>(connectionGroups.AsSpan().ToArray()))))
                        .Match(
                            _ => trigger.Signal(),
                            _ => trigger.SignalError()),

                    _ => throw new NotSupportedException()
                },
                _ => trigger.SignalError());
        }
    }
}
