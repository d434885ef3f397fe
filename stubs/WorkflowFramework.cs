// Stand-in for the workflow host's framework library (namespace Zensaro.WorkflowFramework):
// the engine interface, the job, its events and statuses, as the engines call them.
using System;
using Interfaces;

namespace Zensaro.WorkflowFramework
{
    /// <summary>
    /// Execution state of a job; the upper-case names are aliases used by some engines.
    /// </summary>
    public enum ExecutionStatus
    {
        Queued,
        Inprocess,
        Completed,
        Aborted,
        Error,
        STARTED = Inprocess,
        COMPLETED = Completed,
        FAILED = Error
    }

    /// <summary>
    /// A job handed to an engine by the host.
    /// </summary>
    public class Job
    {
        public string ID { get; set; }
        public string AppID { get; set; }
        public string WorkflowID { get; set; }
        public string ExecutableName { get; set; }
        public string Description { get; set; }
        public string JobParams { get; set; }
        public ExecutionStatus Status { get; set; }
    }

    /// <summary>
    /// Status of a job as reported in its events.
    /// </summary>
    public class JobStatus : Status
    {
    }

    /// <summary>
    /// Arguments of the job events.
    /// </summary>
    public class JobEventArgs : EventArgs
    {
        public string AppID { get; set; }
        public string JobID { get; set; }
        public string WorkflowID { get; set; }
        public JobStatus Status { get; set; } = new JobStatus();
    }

    /// <summary>
    /// A progress message sent with StatusProgressMessage.
    /// </summary>
    public class Message
    {
        public string MessageType { get; set; }
        public string Content { get; set; }

        public Message()
        {
        }

        public Message(string messageType, string content)
        {
            MessageType = messageType;
            Content = content;
        }
    }

    public delegate void JobStartedHandler(object sender, JobEventArgs e);
    public delegate void JobCompletedHandler(object sender, JobEventArgs e);
    public delegate void JobAbortedHandler(object sender, JobEventArgs e);
    public delegate void JobFailedHandler(object sender, JobEventArgs e);
    public delegate void JobNeedsResourcesHandler(object sender, JobEventArgs e);
    public delegate void StatusProgressMessageHandler(object sender, JobEventArgs e, Message message);

    /// <summary>
    /// What the host calls on an engine and the events it listens to.
    /// </summary>
    public interface IJobExecutionEngine
    {
        void StartJob(Job job);
        void AbortJob();
        void GetCurrentJob(out Job job);

        event JobStartedHandler JobStarted;
        event JobCompletedHandler JobCompleted;
        event JobAbortedHandler JobAborted;
        event JobFailedHandler JobFailed;
        event StatusProgressMessageHandler StatusProgressMessage;
        event JobNeedsResourcesHandler JobNeedsResources;
    }
}
