using System.Collections.Specialized;
using Microsoft.Data.Sqlite;

namespace WorkflowScriptAccess
{
    /// <summary>
    /// Names used with the workflow script database.
    /// </summary>
    public static class DBWorkflowResource
    {
        /// <summary>Setting that holds the path of the workflow script database file</summary>
        public const string DBNVColumnName = "WorkflowScriptDB";
    }

    /// <summary>
    /// Access to the workflow script database (SQLite, schema in WorkflowScript.sql).
    /// </summary>
    public class DBWorkflowDataAccess
    {
        private string m_connectionString;

        /// <summary>
        /// Opens the existing database file named in the settings; throws when it can't, and
        /// never creates the file.
        /// </summary>
        public void Initialize(NameValueCollection appSettings)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder
            {
                DataSource = appSettings[DBWorkflowResource.DBNVColumnName],
                Mode = SqliteOpenMode.ReadWrite,
                Pooling = false
            };
            using (SqliteConnection connection = new SqliteConnection(builder.ConnectionString))
            {
                connection.Open();
            }
            m_connectionString = builder.ConnectionString;
        }

        /// <summary>
        /// Sets whether the workflow may resume for the resume type.
        /// </summary>
        public void UpdateAllowResume(string workflowId, string resumeType, bool allowResume)
        {
            using (SqliteConnection connection = new SqliteConnection(m_connectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "UPDATE WorkflowResume SET AllowResume = $allowResume " +
                    "WHERE WorkflowID = $workflowId AND ResumeType = $resumeType";
                command.Parameters.AddWithValue("$allowResume", allowResume ? 1 : 0);
                command.Parameters.AddWithValue("$workflowId", workflowId);
                command.Parameters.AddWithValue("$resumeType", resumeType);
                command.ExecuteNonQuery();
            }
        }
    }
}
