/*
 * Runs one job on an engine picked by class name, prints each event the engine raises, and maps
 * the final status to the exit code. After it creates the engine by reflection, Main subscribes to
 * the events, starts the job, and blocks until JobCompleted, JobAborted or JobFailed sets the wait
 * handle. Ctrl+C becomes AbortJob.
 */
using System;
using System.Threading;
using Zensaro.Core.Common;
using Zensaro.WorkflowFramework;

namespace Example
{
    /// <summary>
    /// Does the workflow host's part for one job:
    /// Example &lt;EngineClass&gt; &lt;jobOrderFile&gt; [workflowId]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: <EngineClass> <jobOrderFile> [workflowId]");
                // Exit code 2 marks a usage error, apart from 1 for a job that did not complete.
                return 2;
            }

            // The logger is registered before the engine exists, because Resolve throws
            // KeyNotFoundException when nothing is registered under the key.
            DIContainer.DIContainer.Register<ILogger>(IxmelorResource.TextLoggerKey, new TextLogger());
            // With args[0] = "AWFileHandling" this finds Zensaro.WorkflowFramework.AWFileHandling;
            // an unknown name throws instead of returning null.
            Type engineType = typeof(AWFileHandling).Assembly.GetType("Zensaro.WorkflowFramework." + args[0], true);
            IJobExecutionEngine engine = (IJobExecutionEngine)Activator.CreateInstance(engineType);

            ExecutionStatus finalStatus = ExecutionStatus.Queued;
            ManualResetEventSlim finished = new ManualResetEventSlim();
            void Finish(string name, JobEventArgs e)
            {
                Print(name, e, null);
                // The status is stored before Set, so Main sees it once Wait returns.
                finalStatus = e.Status.StatusValue;
                finished.Set();
            }

            engine.JobStarted += (sender, e) => Print("JobStarted", e, null);
            engine.StatusProgressMessage += (sender, e, message) => Print("StatusProgressMessage", e, message);
            engine.JobNeedsResources += (sender, e) => Print("JobNeedsResources", e, null);
            engine.JobCompleted += (sender, e) => Finish("JobCompleted", e);
            engine.JobAborted += (sender, e) => Finish("JobAborted", e);
            engine.JobFailed += (sender, e) => Finish("JobFailed", e);
            Console.CancelKeyPress += (sender, e) =>
            {
                // Setting Cancel keeps the process alive, so the final event that follows AbortJob
                // can still arrive.
                e.Cancel = true;
                engine.AbortJob();
            };

            Job job = new Job
            {
                ID = "1",
                AppID = "example",
                WorkflowID = args.Length > 2 ? args[2] : string.Empty,
                ExecutableName = args[0],
                Description = args[0],
                JobParams = args[1]
            };
            engine.StartJob(job);
            finished.Wait();
            // Only Completed gives 0. Wait has no timeout, so if no final event is raised the
            // process blocks forever.
            return finalStatus == ExecutionStatus.Completed ? 0 : 1;
        }

        private static void Print(string name, JobEventArgs e, Message message)
        {
            Console.WriteLine("{0}: status = {1}, description = {2}, message = {3}",
                name, e.Status.StatusValue, e.Status.StatusDescription, message?.Content);
        }
    }
}
