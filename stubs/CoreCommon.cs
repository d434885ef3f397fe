// Stand-in for the host's common library (namespace Zensaro.Core.Common): the logger the engines
// resolve, its categories and severities, the log formats, and a logger writing to standard error.
using System;

namespace Zensaro.Core.Common
{
    public enum Category
    {
        Configuration,
        Debug,
        Error
    }

    public enum Severity
    {
        Error
    }

    /// <summary>
    /// Writes log entries.
    /// </summary>
    public interface ILogger
    {
        void Write(string message, Category category, Severity severity);
    }

    /// <summary>
    /// Keys and formats shared by the framework.
    /// </summary>
    public static class IxmelorResource
    {
        public const string TextLoggerKey = "TextLogger";
        /// <summary>{0} method, {1} message, {2} source, {3} stack trace</summary>
        public const string LogFormat = "Method: {0}, Message: {1}, Source: {2}, StackTrace: {3}";
        /// <summary>{0} method, {1} message</summary>
        public const string LogFormat2 = "Method: {0}, Message: {1}";
    }

    /// <summary>
    /// Writes each entry as a line to standard error.
    /// </summary>
    public class TextLogger : ILogger
    {
        public void Write(string message, Category category, Severity severity)
        {
            Console.Error.WriteLine("{0} {1} {2}: {3}", DateTime.Now, severity, category, message);
        }
    }
}
