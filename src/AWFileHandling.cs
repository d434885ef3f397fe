using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Reflection;

using Zensaro.Core.Common;
using DIContainer;
using Utilities;
using Zensaro.WorkflowFramework;

namespace Zensaro.WorkflowFramework
{
    /// <summary>
    /// Job execution engine that handles the files described by a job order.
    /// </summary>
    public class AWFileHandling : IJobExecutionEngine
    {
        
        /// <summary>
        /// Data passed to the background worker thread.
        /// </summary>
        public class AWFileHandlingData
        {

            /// <summary>
            /// JobOrderFile
            /// </summary>
            public string JobOrderFile { get; set; }

            /// <summary>
            /// Status
            /// </summary>
            public ExecutionStatus CompletionStatus { get; set; }
            /// <summary>
            /// Message
            /// </summary>
            public string Message { get; set; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="jobOrderFileName"></param>
            public AWFileHandlingData(string jobOrderFileName)
            {
                JobOrderFile = jobOrderFileName;
                CompletionStatus = ExecutionStatus.Queued;
                Message = string.Empty;
            }
        }

        #region Fields
        private Job m_job;
        /// <summary>
        /// ExecutionStatus
        /// </summary>
        private ExecutionStatus m_completionStatus = ExecutionStatus.Queued;
        private JobStatus m_jobStatus = new JobStatus();
        private bool m_continueProcessing;
        private JobOrderFileHandler m_fileHandler = new JobOrderFileHandler();
        private AWFileHandlingData sData = null;
        private JobEventArgs jobEventArgs = null;
        private List<Parameter> _copiedFileCollection;
        Dictionary<ErrorStrategy, List<Parameter>> _dictionaryCopyFiles;
        private ILogger m_Logger;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public AWFileHandling()
        {
            m_job = null;
            m_Logger = DIContainer.DIContainer.Resolve<ILogger>(IxmelorResource.TextLoggerKey);
        }
        #endregion


        #region IJobExecutionEngine Members
        /// <summary>
        /// This member starts the job.
        /// Raises the JobStarted event at the beginning of the method,
        /// then processes the job order file on a background thread.
        /// </summary>
        /// <param name="job"></param>
        public void StartJob(Job job)
        {
            #region Prepare Parameter
            // Only one job can run per instance: m_job is set here and never cleared, so a second
            // StartJob on the same instance throws.
            if (m_job != null)
            {
                string infomation = string.Format(ConstResouces.JobExistInfo, MethodInfo.GetCurrentMethod().Name,
                    ConstResouces.JobInProcess, m_job.ID, m_job.AppID, m_job.WorkflowID,
                    m_job.ExecutableName, m_job.Status, m_job.JobParams, m_job.Description);
                throw new Exception(infomation);
            }

            m_job = job;
            m_continueProcessing = true;

            // Before processing job publish JobStarted event
            m_jobStatus.StatusDescription = string.Format(ConstResouces.InprocessDescription, job.Description);
            m_jobStatus.StatusValue = ExecutionStatus.Inprocess;

            jobEventArgs = new JobEventArgs()
            {
                AppID = m_job.AppID,
                JobID = m_job.ID,
                WorkflowID = m_job.WorkflowID,
                Status = m_jobStatus
            };
            if (null != JobStarted)
            {
                JobStarted(this, jobEventArgs);
            }

            if (StatusProgressMessage != null)
            {
                // jobEventArgs is the same object passed to JobStarted above; a listener that
                // keeps that reference sees its Status replaced by a copy holding only the status
                // value.
                jobEventArgs.AppID = m_job.AppID;
                jobEventArgs.JobID = m_job.ID;
                jobEventArgs.WorkflowID = m_job.WorkflowID;
                jobEventArgs.Status = new JobStatus { StatusValue = m_jobStatus.StatusValue };
                Message msg = new Message
                {
                    Content = string.Format(ConstResouces.JobStarted, job.Description, DateTime.Now)
                };

                StatusProgressMessage(this, jobEventArgs, msg);
            }

            // Execute a backround thread to do this
            sData = new AWFileHandlingData(job.JobParams);
            Thread workerThread = new Thread(new ParameterizedThreadStart(analysisWorker_DoWork));
            workerThread.IsBackground = true;
            // Background threads do not keep the process alive, so the job can be cut off if the
            // process exits before RunWorkerCompleted runs.
            workerThread.Start(sData);
            #endregion
        }

        /// <summary>
        /// Runs on the background thread started by StartJob and always ends in RunWorkerCompleted,
        /// so exactly one of JobCompleted, JobAborted or JobFailed is raised per run.
        /// </summary>
        private void analysisWorker_DoWork(object objdata)
        {
            UtilitiesHelper.SetCurrentCulture();

            AWFileHandlingData sData = objdata as AWFileHandlingData;
            try
            {
                // A null argument is replaced by an empty data object first, so the catch block
                // can write to sData without a null check.
                if (sData == null)
                {
                    sData = new AWFileHandlingData(string.Empty);
                    throw new Exception(ConstResouces.ProblemDetected);
                }

                if (!File.Exists(sData.JobOrderFile))
                {
                    throw new Exception(string.Format(ConstResouces.MessageNotFoundFile, sData.JobOrderFile));
                }

                JobOrderReader reader = new JobOrderReader();
                JobOrder order = reader.ReadJobOrder(sData.JobOrderFile);

                //1. verify the job order parameters to ensure the parameters general
                string message = string.Empty;
                bool flag = m_fileHandler.VerifyJobOrderParameters(order, ref message);
                if (!flag)
                    throw new Exception(message);

                //2. group the parameters by identical error strategy
                _dictionaryCopyFiles = new Dictionary<ErrorStrategy, List<Parameter>>();

                flag = m_fileHandler.GroupParametersByErrorStrategy(order, ref message, ref _dictionaryCopyFiles);
                if (!flag)
                {
                    sData.CompletionStatus = ExecutionStatus.Error;
                    throw new Exception(message);
                }

                //3. process the parameter records one by one
                if (ProcessParameterRecords())
                {
                    sData.CompletionStatus = ExecutionStatus.Completed;
                }
                else
                {
                    sData.CompletionStatus = ExecutionStatus.Error;
                }
            }
            catch (Exception ex)
            {
                // A message already set is kept; otherwise the exception text is appended to the
                // generic problem text.
                if (string.IsNullOrEmpty(sData.Message))
                    sData.Message = ConstResouces.ProblemDetected + ex.Message;
                sData.CompletionStatus = ExecutionStatus.Error;
                LogMessage(ex.Message);
            }
            RunWorkerCompleted(sData);
        }

        /// <summary>
        /// Execute parameter records one by one in correct order.
        /// Parameters with the CreateErrorFile strategy are processed first and rolled back on failure.
        /// </summary>
        /// <returns></returns>
        private bool ProcessParameterRecords()
        {
            string message = string.Empty;
            // The CreateErrorFile group runs before every other group, so a failure here rolls
            // back its finished operations and aborts the job before any other group has touched a
            // file.
            if (_dictionaryCopyFiles.ContainsKey(ErrorStrategy.CreateErrorFile))
            {
                if (!PrepareHandlingData(_dictionaryCopyFiles[ErrorStrategy.CreateErrorFile], ref message))
                {
                    // Undoes only the parameters recorded in _copiedFileCollection by this group's
                    // run; the failed parameter itself was never added, so it is not undone.
                    RollbackCopiedFile();
                    // The exception propagates to analysisWorker_DoWork, whose catch block sets
                    // the status to Error and keeps this message in sData.Message.
                    throw new Exception(message);
                }
            }

            // Groups other than CreateErrorFile are only logged on failure; the job still counts
            // as completed, so this method returns true whenever it returns at all.
            foreach (ErrorStrategy errorStrategy in _dictionaryCopyFiles.Keys)
            {
                if (errorStrategy != ErrorStrategy.CreateErrorFile)
                {
                    if (!PrepareHandlingData(_dictionaryCopyFiles[errorStrategy], ref message))
                    {
                        LogMessage(message);
                    }
                }
            }

            return true;
        }

        private void LogMessage(string message)
        {
            // MethodBase.GetCurrentMethod here always yields LogMessage, not the caller.
            message = string.Format(IxmelorResource.LogFormat2, MethodBase.GetCurrentMethod().Name, message);
            m_Logger.Write(message, Zensaro.Core.Common.Category.Configuration, Zensaro.Core.Common.Severity.Error);
        }

        /// <summary>
        /// Reuses the list between groups instead of reallocating it; it is never null after the
        /// first call.
        /// </summary>
        private void BeginCopyTransaction()
        {
            if (_copiedFileCollection == null)
            {
                _copiedFileCollection = new List<Parameter>();
            }
            else
            {
                _copiedFileCollection.Clear();
            }
        }

        void analysisWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Also handles a missing result: a null or non-AWFileHandlingData result is reported
            // as a failure by RunWorkerCompleted.
            RunWorkerCompleted(e.Result as AWFileHandlingData);
        }

        void RunWorkerCompleted(AWFileHandlingData sData)
        {
            if (sData == null)
            {
                sData = new AWFileHandlingData(string.Empty);
                sData.CompletionStatus = ExecutionStatus.Error;
                sData.Message = ConstResouces.ProblemDetected;
            }

            // Keeps the Aborted status set by AbortJob; otherwise takes the worker's result.
            if (m_completionStatus != ExecutionStatus.Aborted)
                m_completionStatus = sData.CompletionStatus;

            PublishJobStatus(m_completionStatus);
        }

        private void PublishJobStatus(ExecutionStatus status)
        {
            // Publish the appropriate job event arguments.
            JobEventArgs jobEvtArgs = new JobEventArgs()
            {
                AppID = m_job.AppID,
                JobID = m_job.ID,
                WorkflowID = m_job.WorkflowID
            };

            switch (status)
            {
                case ExecutionStatus.Completed:
                    {
                        m_jobStatus.StatusValue = ExecutionStatus.Completed;
                        // m_jobStatus is shared and mutated, so listeners of earlier events
                        // holding it also see the new status value.
                        jobEvtArgs.Status = m_jobStatus;

                        if (null != StatusProgressMessage)
                        {
                            Message msg = new Message
                            {
                                Content = string.Format(ConstResouces.JobCompleted, m_job.Description, DateTime.Now.ToString())
                            };

                            StatusProgressMessage(this, jobEvtArgs, msg);
                        }
                        if (null != JobCompleted)
                            JobCompleted(this, jobEvtArgs);
                        break;
                    }
                case ExecutionStatus.Aborted:
                    {
                        m_jobStatus.StatusValue = ExecutionStatus.Aborted;
                        jobEvtArgs.Status = m_jobStatus;

                        if (null != JobAborted)
                            JobAborted(this, jobEvtArgs);
                        break;
                    }
                default:
                    {
                        m_jobStatus.StatusValue = ExecutionStatus.Error;
                        // Reads the field sData, the object StartJob created, not the worker's
                        // local copy; the two are the same object unless the worker received null.
                        m_jobStatus.StatusDescription = sData.Message;
                        jobEvtArgs.Status = m_jobStatus;
                        if (null != JobFailed)
                            JobFailed(this, jobEvtArgs);
                        break;
                    }
            }
        }

        private bool PrepareHandlingData(IList<Parameter> copyCollection, ref string message)
        {
            // Each call clears the shared list, so it only ever holds the parameters of the group
            // currently being processed.
            BeginCopyTransaction();
            bool result = true;

            foreach (Parameter parameter in copyCollection)
            {
                // Stops before the parameter once AbortJob has been called.
                if (!AddMessage(parameter.Source))
                    return false;
                // A failed parameter whose strategy is not CreateErrorFile is still added to the
                // list below, and processing continues with the next one; the group then returns
                // false so that its failure is logged.
                if (!m_fileHandler.ExecuteParameter(parameter, ref message))
                {
                    if (parameter.Strategy == ErrorStrategy.CreateErrorFile)
                        return false;
                    result = false;
                }
                _copiedFileCollection.Add(parameter);
            }
            return result;
        }

        /// <summary>
        /// An undo failure for one parameter is logged and the rest are still undone.
        /// </summary>
        private void RollbackCopiedFile()
        {
            string message = string.Empty;
            if (_copiedFileCollection != null)
            {
                foreach (Parameter parameter in _copiedFileCollection)
                {
                    if (!m_fileHandler.UndoExecuteParameter(parameter, ref message))
                    {
                        LogMessage(message);
                    }
                }
            }
        }
        /// <summary>
        /// This member aborts running job.
        /// It sets the m_continueProcessing flag as false and marks the completion status as aborted.
        /// If m_continueProcessing is false then AddMessage() reports that processing should stop.
        /// </summary>
        public void AbortJob()
        {
            // Only sets flags; the worker thread stops before its next parameter, when
            // PrepareHandlingData asks AddMessage.
            m_continueProcessing = false;
            m_completionStatus = ExecutionStatus.Aborted;
        }

        /// <summary>
        /// This member returns current value of the Jobs public property if there is a processing still running.
        /// </summary>
        /// <param name="job"></param>
        public void GetCurrentJob(out Job job)
        {
            job = m_job;
        }
        /// <summary>
        /// This event is called when the job is started
        /// </summary>
        public event JobStartedHandler JobStarted;

        /// <summary>
        /// This event is called when the job is completed
        /// </summary>
        public event JobCompletedHandler JobCompleted;

        /// <summary>
        /// This event is called when the job is aborted
        /// </summary>
        public event JobAbortedHandler JobAborted;

        /// <summary>
        /// This event is called when job fails
        /// </summary>
        public event JobFailedHandler JobFailed;

        /// <summary>
        /// This event is called when status message needs to be created 
        /// </summary>
        public event StatusProgressMessageHandler StatusProgressMessage;

        /// <summary>
        /// This member is not in use.
        /// It is there as the job execution engine interface requires it.
        /// </summary>
        public event JobNeedsResourcesHandler JobNeedsResources;

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns false once AbortJob has been called, signalling the caller to stop processing.
        /// </summary>
        private bool AddMessage(string message)
        {
            AddStatusProgressMessage("Text", message);
            return m_continueProcessing;
        }

        private void AddStatusProgressMessage(string messageType, string text)
        {
            Message msg = new Message(messageType, text);
            if (StatusProgressMessage != null)
            {
                JobEventArgs jobEventArgs = new JobEventArgs()
                {
                    AppID = m_job.AppID,
                    JobID = m_job.ID,
                    WorkflowID = m_job.WorkflowID,
                    Status = m_jobStatus
                };
                StatusProgressMessage(this, jobEventArgs, msg);
            }
        }

        #endregion
    }
}
