/*
 * Tests of the AWValidFileCheck engine against a SQLite database built for each test from
 * WorkflowScript.sql. The database holds one WorkflowResume row for wf1 and Daily with AllowResume
 * 1. Each job order lists an existing source, a missing source, and a parameter naming the
 * database and resume type. The tests check the final event, the AllowResume flag, and that no new
 * tmp*.tmp files remain in the system temp folder.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Zensaro.WorkflowFramework.Tests
{
    public class AWValidFileCheckTests : EngineRun
    {
        private readonly string m_db;

        public AWValidFileCheckTests()
        {
            // The database file lies in the test's own folder, so each test starts from a fresh
            // database.
            m_db = PathOf("workflow.db");
            Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "WorkflowScript.sql")) +
                "INSERT INTO WorkflowResume VALUES ('wf1', 'Daily', 1);");
        }

        private long Execute(string sql)
        {
            // Pooling is off, so no connection keeps the file open after disposal and Dispose can
            // delete the folder.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + m_db + ";Pooling=False"))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = sql;
                // Returns the first column of the first row, or 0 when no row comes back.
                return Convert.ToInt64(command.ExecuteScalar() ?? 0L);
            }
        }

        private long AllowResume()
        {
            return Execute("SELECT AllowResume FROM WorkflowResume WHERE WorkflowID = 'wf1' AND ResumeType = 'Daily'");
        }

        /// <summary>The temporary files the engine's copies would be left in.</summary>
        private static string[] TempFiles()
        {
            // Snapshots taken before and after a run are compared with Except, so files already in
            // the folder are ignored.
            return Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp");
        }

        private string Order(string scriptDb)
        {
            // missing.txt is never written, yet ReadableSourcesComplete still expects completion
            // with it listed.
            WriteFile("a.txt", "a");
            return WriteFile("check.xml", string.Format(
                "<JobOrder><parameter source=\"{0}\" /><parameter source=\"{1}\" />" +
                "<parameter ScriptDB=\"{2}\" CachedResumeType=\"Daily\" /></JobOrder>",
                PathOf("a.txt"), PathOf("missing.txt"), scriptDb));
        }

        [Fact]
        public void ReadableSourcesComplete()
        {
            AWValidFileCheck engine = new AWValidFileCheck();
            string[] tempFiles = TempFiles();

            Job job = Run(engine, Order(m_db));

            Assert.Equal("JobCompleted", m_finalEvent);
            Assert.Equal("Completed", m_progress[m_progress.Count - 1]);
            Assert.Equal(1, AllowResume());
            Assert.Empty(TempFiles().Except(tempFiles));
            engine.GetCurrentJob(out Job current);
            Assert.Same(job, current);
        }

        [Fact]
        public void UnreadableSourceSwitchesResumeOff()
        {
            string order = Order(m_db);
            string[] tempFiles = TempFiles();
            // FileShare.None makes a.txt unreadable for the whole run; the lock is released only
            // after Run has seen the final event.
            using (new FileStream(PathOf("a.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Run(new AWValidFileCheck(), order);
            }

            Assert.Equal("JobFailed", m_finalEvent);
            Assert.StartsWith("Cannot resume, file checking fail.", m_finalArgs.Status.StatusDescription);
            Assert.Equal(0, AllowResume());
            Assert.Empty(TempFiles().Except(tempFiles));
        }

        [Fact]
        public void MissingScriptDbFails()
        {
            string order = Order(PathOf("none.db"));
            using (new FileStream(PathOf("a.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Run(new AWValidFileCheck(), order);
            }

            Assert.Equal("JobFailed", m_finalEvent);
            Assert.StartsWith("A problem has been encountered, please run the job again.", m_finalArgs.Status.StatusDescription);
            // Opening the missing database must not create it, and the real row keeps AllowResume
            // at 1.
            Assert.False(File.Exists(PathOf("none.db")));
            Assert.Equal(1, AllowResume());
        }
    }
}
