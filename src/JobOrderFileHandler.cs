using System;
using System.Collections.Generic;
using System.IO;

namespace Zensaro.WorkflowFramework
{
    /// <summary>
    /// Verifies, groups, executes and undoes the file operations of a job order.
    /// </summary>
    public class JobOrderFileHandler
    {
        private const string CopyAction = "Copy";
        private const string MoveAction = "Move";

        /// <summary>
        /// Returns false, with a message naming the parameter, when its Action is not Copy or Move
        /// or its source or destination is empty.
        /// </summary>
        public bool VerifyJobOrderParameters(JobOrder order, ref string message)
        {
            foreach (Parameter parameter in order.Parameters)
            {
                if ((parameter.Action != CopyAction && parameter.Action != MoveAction)
                    || string.IsNullOrEmpty(parameter.Source) || string.IsNullOrEmpty(parameter.Destination))
                {
                    message = string.Format("Invalid parameter: Action = {0}, source = {1}, destination = {2}",
                        parameter.Action, parameter.Source, parameter.Destination);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the dictionary with the parameters of each error strategy in file order; returns
        /// false when the job order has no parameter.
        /// </summary>
        public bool GroupParametersByErrorStrategy(JobOrder order, ref string message,
            ref Dictionary<ErrorStrategy, List<Parameter>> groups)
        {
            if (order.Parameters.Count == 0)
            {
                message = "The job order has no parameter.";
                return false;
            }

            foreach (Parameter parameter in order.Parameters)
            {
                if (!groups.ContainsKey(parameter.Strategy))
                    groups.Add(parameter.Strategy, new List<Parameter>());
                groups[parameter.Strategy].Add(parameter);
            }
            return true;
        }

        /// <summary>
        /// Copies or moves the source to the destination, overwriting it; returns false with the
        /// exception's message when that fails.
        /// </summary>
        public bool ExecuteParameter(Parameter parameter, ref string message)
        {
            try
            {
                if (parameter.Action == MoveAction)
                    File.Move(parameter.Source, parameter.Destination, true);
                else
                    File.Copy(parameter.Source, parameter.Destination, true);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Undoes an executed parameter: a copy's destination is deleted, a moved file is moved
        /// back; returns false with the exception's message when that fails.
        /// </summary>
        public bool UndoExecuteParameter(Parameter parameter, ref string message)
        {
            try
            {
                if (parameter.Action == MoveAction)
                    File.Move(parameter.Destination, parameter.Source, true);
                else
                    File.Delete(parameter.Destination);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }
    }
}
