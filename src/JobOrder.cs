using System.Collections.Generic;

namespace Zensaro.WorkflowFramework
{
    /// <summary>
    /// What happens to the job when a parameter fails.
    /// </summary>
    public enum ErrorStrategy
    {
        /// <summary>The failure is passed over and the other parameters still run.</summary>
        Continue,
        /// <summary>The failure undoes the group's done parameters and fails the job.</summary>
        CreateErrorFile
    }

    /// <summary>
    /// One file operation of a job order.
    /// </summary>
    public class Parameter
    {
        /// <summary>Copy or Move</summary>
        public string Action { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public ErrorStrategy Strategy { get; set; }
    }

    /// <summary>
    /// The file operations a job order lists, in file order.
    /// </summary>
    public class JobOrder
    {
        public List<Parameter> Parameters { get; } = new List<Parameter>();
    }
}
