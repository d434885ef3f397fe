// Stand-in for the workflow host's Interfaces library: the status value and its description.
using Zensaro.WorkflowFramework;

namespace Interfaces
{
    /// <summary>
    /// A status value with its description.
    /// </summary>
    public class Status
    {
        public ExecutionStatus StatusValue { get; set; }
        public string StatusDescription { get; set; }
    }
}
