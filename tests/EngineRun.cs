/*
 * Base class for engine tests. Each instance owns a new temp folder, registers the text logger,
 * and offers Run, which subscribes to an engine's events, starts a job whose JobParams is the job
 * order path, and waits for a final event. xUnit creates one instance per test and calls Dispose
 * afterwards, which deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;
using Zensaro.Core.Common;
using Zensaro.WorkflowFramework;

namespace Zensaro.WorkflowFramework.Tests
{
    /// <summary>
    /// A temporary folder for a test's files, and a run of an engine as the example host joins it,
    /// recording the events it raises.
    /// </summary>
    public abstract class EngineRun : IDisposable
    {
        protected readonly string m_dir = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Holds the contents of every progress message, in the order they were raised.
        /// </summary>
        protected readonly List<string> m_progress = new List<string>();
        protected string m_finalEvent;
        protected JobEventArgs m_finalArgs;

        protected EngineRun()
        {
            // Overwrites any logger already registered under the key.
            DIContainer.DIContainer.Register<ILogger>(IxmelorResource.TextLoggerKey, new TextLogger());
        }

        protected string PathOf(string name)
        {
            return Path.Combine(m_dir, name);
        }

        protected string WriteFile(string name, string content)
        {
            File.WriteAllText(PathOf(name), content);
            return PathOf(name);
        }

        /// <summary>
        /// Starts the job with the job order and waits for its final event.
        /// </summary>
        protected Job Run(IJobExecutionEngine engine, string jobOrder, Action<string> onProgress = null)
        {
            ManualResetEventSlim finished = new ManualResetEventSlim();
            engine.StatusProgressMessage += (sender, e, message) =>
            {
                m_progress.Add(message.Content);
                // The callback runs inside the event, so a test can act mid-run, for example by
                // aborting.
                onProgress?.Invoke(message.Content);
            };
            // The fields are set before Set, so reads after the wait see them.
            engine.JobCompleted += (sender, e) => { m_finalEvent = "JobCompleted"; m_finalArgs = e; finished.Set(); };
            engine.JobAborted += (sender, e) => { m_finalEvent = "JobAborted"; m_finalArgs = e; finished.Set(); };
            engine.JobFailed += (sender, e) => { m_finalEvent = "JobFailed"; m_finalArgs = e; finished.Set(); };

            // WorkflowID wf1 matches the WorkflowResume row that the AWValidFileCheck tests
            // insert.
            Job job = new Job { ID = "1", AppID = "tests", WorkflowID = "wf1", Description = "test", JobParams = jobOrder };
            engine.StartJob(job);
            // The 30-second limit makes the test fail instead of hang.
            Assert.True(finished.Wait(TimeSpan.FromSeconds(30)));
            return job;
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }
    }
}
