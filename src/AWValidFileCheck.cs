/*
 * Runs a job that loads the job order file named in the job's parameters on a background thread,
 * finds every parameter carrying a "source" attribute, and copies each such existing file to a
 * temporary file to prove it can be read. StartJob accepts one job, raises JobStarted and a
 * progress message, then starts the worker thread with an AWFValidFile holding the job order path
 * and workflow id. The worker records a status and message on that object, and RunWorkerCompleted
 * turns it into a Status that PublishJobStatus raises as JobCompleted or JobFailed. When a source
 * file cannot be read, the workflow's resume flag in the workflow database is set to false. m_job
 * is set once in StartJob and is read by every event publisher, so StartJob must run before any
 * completion is published.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Zensaro.Core.Common;
using Utilities;
using DIContainer;
using WorkflowScriptAccess;
using JobOrderReader;
using System.Reflection;
using Interfaces;
using System.Collections.Specialized;

namespace Zensaro.WorkflowFramework
{
    /// <summary>Job execution engine that checks the source files of a job order can be read</summary>
	public class AWValidFileCheck : IJobExecutionEngine
	{
        /// <summary>
        /// Result carrier passed to the worker thread; the worker fills CompletionStatus and
        /// Message, and RunWorkerCompleted reads them.
        /// </summary>
        public class AWFValidFile
        {
            /// <summary>
            /// Path of the job order file, taken from Job.JobParams in StartJob.
            /// </summary>
            public string JobOrderFile { get; set; }
            public string WorkflowId { get; set; }
            public ExecutionStatus CompletionStatus { get; set; }
            public string Message { get; set; }

            public AWFValidFile(string jobOrderFileName, string workflowId)
            {
                JobOrderFile = jobOrderFileName;
                WorkflowId = workflowId;
                // The enum's zero value; the worker overwrites it on success, after the resume
                // update, and in its catch block.
                CompletionStatus = default(ExecutionStatus);
                // Starting empty lets the worker's catch block tell whether a message was already
                // set before it writes its own.
                Message = string.Empty;
           }
        }

        #region private fields

        /// <summary>
        /// Holds the single job of this engine; a second StartJob while it is non-null throws, and
        /// nothing in this class resets it.
        /// </summary>
        private Job m_job = null;
		/// <summary>
		/// Shared status object; StartJob and AddStatusProgressMessage hand this same instance to
		/// event handlers.
		/// </summary>
		private JobStatus m_jobStatus = new JobStatus();
		private ILogger m_Logger = null;
        private JobOrderFileHandler m_fileHandler = new JobOrderFileHandler();
        private AWFValidFile sData = null;
        /// <summary>
        /// Built in StartJob and reused for the started progress message, whose fields are set
        /// again before that event is raised.
        /// </summary>
        private JobEventArgs jobEventArgs = null;
        #endregion

        #region public events
        public event JobStartedHandler JobStarted;
        public event JobCompletedHandler JobCompleted;
        public event JobAbortedHandler JobAborted;
        public event JobFailedHandler JobFailed;
        public event StatusProgressMessageHandler StatusProgressMessage;
        public event JobNeedsResourcesHandler JobNeedsResources;
        #endregion

        /// <summary>Constructor</summary>
        public AWValidFileCheck()
        {
            // Initialize
            m_job = null;

            // Logger resolved by key from the DI container; every log write in this class goes
            // through it.
            m_Logger = DIContainer.DIContainer.Resolve<ILogger>(IxmelorResource.TextLoggerKey);
        }

        /// <summary>Start the job</summary>
        /// <param name="job">Job just retrieved from work queue. Attributes filled by workflow engine host:
        ///  URL, ID</param>
        public void StartJob(Job job)
        {
            // One engine instance runs one job; the exception text lists the details of the job
            // already held.
            if (m_job != null)
            {
                string text = string.Format(ConstResouces.JobExistInfo,
                System.Reflection.MethodBase.GetCurrentMethod().Name, ConstResouces.JobInProcess, m_job.ID,
                    m_job.AppID, m_job.WorkflowID, m_job.ExecutableName, m_job.Status,
                    m_job.JobParams, m_job.Description);

                throw new Exception(text);
            }

            m_job = job;

            m_jobStatus.StatusDescription = String.Format(ConstResouces.InprocessDescription, job.Description);
            m_jobStatus.StatusValue = ExecutionStatus.STARTED;

            jobEventArgs = new JobEventArgs()
            {
                AppID = m_job.AppID,
                JobID = m_job.ID,
                WorkflowID = m_job.WorkflowID,
                Status = m_jobStatus
            };

            // JobStarted handlers receive args whose Status is m_jobStatus itself, with STARTED
            // and the in-process description.
            if (JobStarted != null)
            {
                JobStarted(this, jobEventArgs);
            }

            if (StatusProgressMessage != null)
            {
                jobEventArgs.AppID = m_job.AppID;
                jobEventArgs.JobID = m_job.ID;
                jobEventArgs.WorkflowID = m_job.WorkflowID;
                // A fresh JobStatus carrying only the status value, so handlers changing it leave
                // m_jobStatus alone; its description stays unset.
                jobEventArgs.Status = new JobStatus() { StatusValue = m_jobStatus.StatusValue };

                Message message = new Message() { Content = String.Format(ConstResouces.JobStarted,
                    job.Description, DateTime.Now) };
                StatusProgressMessage(this, jobEventArgs, message);
            }

            // JobParams is used as the path of the job order file to read.
            sData = new AWFValidFile(job.JobParams, job.WorkflowID);
            Thread analysisThread = new Thread(this.analysisWorker_DoWork);
            // A background thread does not keep the process alive; StartJob returns once it has
            // started, and the outcome arrives only through the events.
            analysisThread.IsBackground = true;
            analysisThread.Start(sData);
        }

        void analysisWorker_DoWork(object objdata)
        {
            UtilitiesHelper.SetCurrentCulture();

            AWFValidFile sData = objdata as AWFValidFile;
            
            try
            {
                {
                    // A null argument is replaced by an empty placeholder so the catch block and
                    // RunWorkerCompleted still have an object to fill.
                    if (sData == null)
                    {
                        sData = new AWFValidFile(string.Empty, string.Empty);
                        throw new Exception(ConstResouces.ProblemDetected);
                    }

                    // Check the file exist or not.
                    if (!File.Exists(sData.JobOrderFile))
                        throw new Exception(string.Format(ConstResouces.MessageNotFoundFile, sData.JobOrderFile));

                    // Read the job order to see what files need to be validate. 
                    WFStepParameterReader jo = new WFStepParameterReader();
                    // A false Load is turned into an exception so every failure path ends in the
                    // same catch block.
                    if ( ! jo.Load(sData.JobOrderFile) )
                        throw new Exception(ConstResouces.ParamFileReadError);

                    // Get all the file to be validated. 
                    List<List<KeyValuePair<string, string>>> allFiles = jo.GetAllParametersWithAttribute(ConstResouces.ParameterNode, "source");
                    // True when every existing source file could be copied; false at the first one
                    // that could not.
                    if (ProcessFiles(allFiles))
                    {
                        sData.CompletionStatus = ExecutionStatus.COMPLETED;
                    }
                    else
                    {
                        // file processing failed, if resume = yes, change to no, status = fail.
                        // The workflow database name and resume type are taken from the first
                        // matching parameter only; an empty list makes the index below throw, and
                        // the catch reports the job as failed.
                        List<string> scriptName = jo.GetAttributeValue(ConstResouces.ParameterNode, ConstResouces.WorkflowScriptParam);
                        List<string> resumeType = jo.GetAttributeValue(ConstResouces.ParameterNode, ConstResouces.ResumeJobType);

                        DBWorkflowDataAccess scriptDataAccess = new DBWorkflowDataAccess();

                        // Only when the workflow database opens are resuming disabled and the job
                        // marked FAILED with CannotResumeMsg.
                        if (InitWorkflowScriptAccess(scriptDataAccess, scriptName[0]))
                        {
                            scriptDataAccess.UpdateAllowResume(sData.WorkflowId, resumeType[0], false);
                            sData.Message = ConstResouces.CannotResumeMsg;
                            sData.CompletionStatus = ExecutionStatus.FAILED;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A message already set earlier is kept; otherwise ProblemDetected is prefixed to
                // the exception text.
                if (string.IsNullOrEmpty(sData.Message))
                    sData.Message = ConstResouces.ProblemDetected + ex.Message;
                // Finish the process with error
                sData.CompletionStatus = ExecutionStatus.FAILED;
                LogMessage(ex.Message);
            }
            
            // Reached on both the success and failure paths, so each run ends by publishing its
            // outcome.
            RunWorkerCompleted(sData);
        }

        /// <summary>
        /// Walks each step's key/value list and acts only on keys equal to "source"; files that do
        /// not exist are skipped rather than failed. Example: steps [[source=a.txt present],
        /// [source=b.txt missing]] copy a.txt, skip b.txt and return true.
        /// </summary>
        private bool ProcessFiles(List<List<KeyValuePair<string, string>>> fileList)
        {
            foreach (var step in fileList)
            {
                foreach (KeyValuePair<string, string> param in step)
                {
                    if (param.Key == "source")
                    {
                        // Read all the input files, if there is something wrong. Return false.
                        if (File.Exists(param.Value))
                        {
                            try
                            {
                                // GetTempFileName creates an empty file, which is why the copy
                                // below is allowed to overwrite.
                                string newFile = Path.GetTempFileName();
                                // Copying each source to a temporary file proves the file can be
                                // opened and read in full; the copy is deleted afterwards.
                                try
                                {
                                    File.Copy(param.Value, newFile, true);
                                }
                                finally
                                {
                                    // The temporary copy is removed even when the copy throws; any
                                    // exception here or from GetTempFileName reaches the outer
                                    // catch and yields false.
                                    File.Delete(newFile);
                                }
                            }
                            catch
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Opens the workflow database by passing dbName under the DBNVColumnName key in a settings
        /// collection, returning true on success. On an exception it logs the exception details,
        /// then a second "Could not open db file" entry, and returns false.
        /// </summary>
        protected bool InitWorkflowScriptAccess(DBWorkflowDataAccess dataAccess, string dbName)
        {
            try
            {
                NameValueCollection appSettings = new NameValueCollection();
                appSettings.Add(DBWorkflowResource.DBNVColumnName, dbName);
                dataAccess.Initialize(appSettings);
                return true;
            }
            catch (Exception ex)
            {
                string log = string.Format(IxmelorResource.LogFormat,
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message,
                    ex.Source, ex.StackTrace);
                m_Logger.Write(log, Category.Error, Severity.Error);
            }

            string text = string.Format(IxmelorResource.LogFormat,
                System.Reflection.MethodBase.GetCurrentMethod().Name, "Could not open db file", dbName, string.Empty);
            m_Logger.Write(text, Category.Error, Severity.Error);
            return false;
        }

        private void LogMessage(string message)
        {
            // GetCurrentMethod here names LogMessage itself, not its caller; the entry is written
            // with Debug category and Error severity.
            string formatedMsg = string.Format(IxmelorResource.LogFormat2,
                MethodBase.GetCurrentMethod().Name, message);
            m_Logger.Write(formatedMsg, Category.Debug, Severity.Error);
        }

        void analysisWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result is cast with as, so anything other than an AWFValidFile becomes null, which
            // RunWorkerCompleted reports as a failure.
            RunWorkerCompleted(e.Result as AWFValidFile);
        }

        void RunWorkerCompleted(AWFValidFile sData)
        {
            Status executionStatus = new Status();

            // A missing result is published as FAILED with the generic problem text.
            if (sData == null)
            {
                executionStatus.StatusValue = ExecutionStatus.FAILED;
                executionStatus.StatusDescription = ConstResouces.ProblemDetected;
            }
            else
            {
                executionStatus.StatusValue = sData.CompletionStatus;
                executionStatus.StatusDescription = sData.Message;
            }

            PublishJobStatus(executionStatus);
        }

        private void PublishJobStatus(Status status)
        {
            // Fresh args carrying the ids of m_job; the status value and description are copied
            // onto its Status below.
            JobEventArgs eventArgs = new JobEventArgs()
            {
                AppID = m_job.AppID,
                JobID = m_job.ID,
                WorkflowID = m_job.WorkflowID
            };
            eventArgs.Status.StatusValue = status.StatusValue;
            eventArgs.Status.StatusDescription = status.StatusDescription;

            // Only COMPLETED counts as success; every other value, including STARTED or the
            // default, is published as FAILED.
            switch (status.StatusValue)
            {
                case ExecutionStatus.COMPLETED:
                    if (StatusProgressMessage != null)
                    {
                        Message message = new Message()
                        {
                            Content = status.StatusValue.ToString()
                        };
                        StatusProgressMessage(this, eventArgs, message);
                    }

                    if (JobCompleted != null)
                        JobCompleted(this, eventArgs);

                    break;

                default:
                    eventArgs.Status.StatusValue = ExecutionStatus.FAILED;
                    // The current time is appended straight after the description text, with no
                    // separator.
                    if (String.IsNullOrEmpty(status.StatusDescription))
                        eventArgs.Status.StatusDescription = ConstResouces.ProblemDetected + DateTime.Now.ToString();
                    else
                        eventArgs.Status.StatusDescription = status.StatusDescription + DateTime.Now.ToString();
                    if (JobFailed != null)
                        JobFailed(this, eventArgs);
                    break;
            }
        }

        /// <summary>Abort the job</summary>
        public void AbortJob()
        {}

        /// <summary>Get the job currently held by this engine</summary>
        /// <param name="job">The current job, or null if no job has been started</param>
        public void GetCurrentJob(out Job job)
        {
            // Returns the job set by StartJob, or null before any job has started.
            job = m_job;
        }

        private bool AddMessage(string message)
        {
            // Wraps the text as a "Text"-type progress message; the result is always true.
            AddStatusProgressMessage("Text", message);
            return true;
        }

        private void AddStatusProgressMessage(string messageType, string text)
        {
            Message message = new Message(messageType, text);

            if (StatusProgressMessage != null)
            {
                // These args share m_jobStatus, so handlers see the status set in StartJob; m_job
                // must already be set.
                JobEventArgs eventArgs = new JobEventArgs()
                {
                    AppID = m_job.AppID,
                    JobID = m_job.ID,
                    WorkflowID = m_job.WorkflowID,
                    Status = m_jobStatus,
                };

                StatusProgressMessage(this, eventArgs, message);
            }
        }
    }
}
