/*
 * Runs the bundled fort.exe tool for two kinds of request: creating a user package at a manifest
 * path, and setting a project's list of source directories. Each handler builds the argument list,
 * the working directory and a success and a failure callback, then passes them to RunFortProcess.
 * RunFortProcess starts the tool with no window and sends each standard-output line to the footer
 * as it arrives. It collects standard-error lines and waits up to 15 seconds for the tool to exit.
 * Exit code 0 runs the success callback and any other code runs the failure callback, while a
 * timeout kills the process without running either.
 */
using System.Diagnostics;
using System.Text;
using FunctionalProgramming;
using AgentModel;
using AgentModel.Contract;
using MessageBus;
using BrariTix.Messages.Commands;
using ProjectTree.Application.Messages;
using ProjectTree.Infrastructure.Properties;

namespace ProjectTree.Infrastructure.Details
{
    internal sealed class FortProxy : BaseAgent<IFortProxyMessage>
    {
        private readonly IMessageBus _messageBus;

        public FortProxy(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IMessageBus messageBus)
          : base(errorHandler, logAgent, null, false)
        {
            this._messageBus = messageBus;
            this.RegisterHandler<Initialize>(new Func<Initialize, Task>(this.Handle));
            this.RegisterHandler<UpdateSourceDirectories>(
                new Func<UpdateSourceDirectories, Task>(
                    this.Handle));
        }

        private Task Handle(Initialize c)
        {
            // The manifest path is passed as the last argument and is also used below as the
            // working directory.
            IEnumerable<string> initArgs = new string[]
            {
                "init",
                "--name=user-package",
                "--vcs=none",
                "--no-src",
                c.FortManifestFilePath
            };
            string fortManifestFilePath = c.FortManifestFilePath;
            Func<Task> ok = () => c.OnInitialized();
            // A failed init needs no extra work here, so the user sees the error only through the
            // footer message that RunFortProcess posts.
            Func<Task> failure = () => Task.CompletedTask;
            return this.RunFortProcess(initArgs, fortManifestFilePath, ok, failure);
        }

        private Task Handle(UpdateSourceDirectories c)
        {
            // The subcommand comes first, then each directory path in order. For example, paths A
            // and B give "unstable-set-whitelist A B", and an empty DirectoryPaths leaves only the
            // subcommand.
            IEnumerable<string> arguments = new List<string>(new List<string>
            {
            "unstable-set-whitelist"
            }).Concat(c.DirectoryPaths);
            string workingDirectory = c.ProjectDirectoryPath;
            Func<Task> ok = () => c.OnSuccess(Unit.Default);
            // The notification is sent first, and OnFailure runs only after that send has
            // completed.
            Func<Task> failure = () => _messageBus.Send(new ShowNotificationCommand(Resources.UnknownProjectError, Resources.ProjectError))
                .Then(() => c.OnFailure());
            return Prelude.Some(arguments).Tap(each => RunFortProcess(each, workingDirectory, ok, failure));
        }

        private Task RunFortProcess(
            IEnumerable<string> arguments,
            string workingDirectory,
            Func<Task> ok,
            Func<Task> failure)
        {
            // The tool is looked for only under the application's base directory, in Compiler/bin.
            // When the file is absent, the Where step below drops the path, so no process is
            // started.
            Option<string> fortFilePath = Prelude.Some(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Compiler", "bin", "fort.exe"));
            // UseShellExecute must be false for output to be redirected. The 15000 ms token source
            // and the process are both disposed by the nested Using calls once the wait has
            // finished.
            return fortFilePath
                .Where(new Func<string, bool>(File.Exists))
                .Map(fortFileName => new ProcessStartInfo(fortFileName, arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8,
                    WorkingDirectory = workingDirectory
                })
                .Map(new Func<ProcessStartInfo, Process>(Process.Start))
                .Map(process => (process, output: new StringBuilder()))
                .Tap(tuple => new CancellationTokenSource(15000)
                    .Using(cancellation => tuple.process.Using(process =>
                    {
                        // Error lines are buffered rather than shown at once, and are posted as a
                        // single message after exit. Null lines (end of stream) and empty lines
                        // are skipped.
                        DataReceivedEventHandler onErrorDataReceived = (_, args) =>
                        {
                            args.Data
                                .AsOption()
                                .Where(data => !string.IsNullOrEmpty(data))
                                .Tap(new Action<string>(data => tuple.output.AppendLine(data)));
                        };
                        // Output lines go to the footer as soon as they arrive, so the user sees
                        // progress while the tool runs.
                        DataReceivedEventHandler onOutputDataReceived = (_, args) =>
                        {
                            args.Data
                                .AsOption()
                                .Where(data => !string.IsNullOrEmpty(data))
                                .Tap(data => _messageBus.Send(new AddMessageToFooter(data, null)));
                        };

                        // The handlers are attached before BeginErrorReadLine and
                        // BeginOutputReadLine so that no early line is raised with no subscriber.
                        // ExitCode is read only after WaitForExitAsync has returned. If the token
                        // fires first, WaitForExitAsync throws OperationCanceledException, and
                        // OnFailure then kills the whole process tree and posts the timeout text.
                        // Other exceptions fail the Where test, so nothing is posted for them.
                        return Prelude
                            .TryCatch(
                                () => Prelude.Some()
                                    .Tap(new Action<Unit>(_ => process.ErrorDataReceived += onErrorDataReceived))
                                    .Tap(new Action<Unit>(_ => process.OutputDataReceived += onOutputDataReceived))
                                    .Tap(new Action<Unit>(_ => process.BeginErrorReadLine()))
                                    .Tap(new Action<Unit>(_ => process.BeginOutputReadLine()))
                                    .Tap(new Func<Unit, Task>(_ => process.WaitForExitAsync(cancellation.Token)))
                                    .Map(_ => string.Join(Environment.NewLine, tuple.output))
                                    .IfElse(
                                        _ => process.ExitCode == 0,
                                        outputMessage => Task.WhenAll(
                                            _messageBus.Send(new AddMessageToFooter(outputMessage, null)),
                                            ok()),
                                        outputMessage => Task.WhenAll(
                                            _messageBus.Send(new AddMessageToFooter(new InvalidOperationException(outputMessage))),
                                            failure())),
                                cancellation.Token)
                            .OnFailure(ex => Prelude.Some()
                                .Where(_ => ex is OperationCanceledException)
                                .Tap(new Action<Unit>(_ => process.Kill(true)))
                                .Tap(new Func<Unit, Task>(_ => _messageBus.Send(
                                    new AddMessageToFooter(new InvalidOperationException(Resources.FortTimeout))))));
                    })))
                .Ignore();
        }
    }
}
