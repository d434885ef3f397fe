using System;
using System.Collections.Generic;
using JobOrderReader;

namespace Zensaro.WorkflowFramework
{
    /// <summary>
    /// Builds a JobOrder from the parameter elements of a job order file that have an Action.
    /// </summary>
    public class JobOrderReader
    {
        /// <summary>
        /// Reads the job order; throws with ParamFileReadError when the file can't be loaded.
        /// </summary>
        /// <param name="path">Path of the job order file</param>
        public JobOrder ReadJobOrder(string path)
        {
            WFStepParameterReader reader = new WFStepParameterReader();
            if (!reader.Load(path))
                throw new Exception(ConstResouces.ParamFileReadError);

            JobOrder order = new JobOrder();
            foreach (List<KeyValuePair<string, string>> attributes in
                reader.GetAllParametersWithAttribute(ConstResouces.ParameterNode, ConstResouces.Action))
            {
                Parameter parameter = new Parameter();
                foreach (KeyValuePair<string, string> attribute in attributes)
                {
                    if (attribute.Key == ConstResouces.Action)
                        parameter.Action = attribute.Value;
                    else if (attribute.Key == ConstResouces.ValidateFileParam)
                        parameter.Source = attribute.Value;
                    else if (attribute.Key == "destination")
                        parameter.Destination = attribute.Value;
                    else if (attribute.Key == "ErrorStrategy")
                        parameter.Strategy = Enum.Parse<ErrorStrategy>(attribute.Value);
                }
                order.Parameters.Add(parameter);
            }
            return order;
        }
    }
}
