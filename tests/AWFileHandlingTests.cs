/*
 * Tests of the AWFileHandling engine. Each test writes source files and an XML job order into its
 * folder, runs the engine through EngineRun, then checks the final event and which files exist.
 * The tests cover a clean copy and move, a failure under each error strategy, rejected parameters,
 * an abort midway, a missing job order with a second start, and a direct undo of a move.
 */
using System;
using System.IO;
using Xunit;

namespace Zensaro.WorkflowFramework.Tests
{
    public class AWFileHandlingTests : EngineRun
    {
        private string Order(params string[] parameters)
        {
            // Returns the path of the job order file, which Run passes as JobParams.
            return WriteFile("order.xml", "<JobOrder>" + string.Concat(parameters) + "</JobOrder>");
        }

        private string Param(string action, string source, string destination, string strategy)
        {
            // An empty destination stays empty instead of becoming a folder path, so the attribute
            // is present but fails the IsNullOrEmpty check in verification.
            return string.Format("<parameter Action=\"{0}\" source=\"{1}\" destination=\"{2}\" ErrorStrategy=\"{3}\" />",
                action, PathOf(source), destination == "" ? "" : PathOf(destination), strategy);
        }

        [Fact]
        public void CopyAndMoveComplete()
        {
            WriteFile("a.txt", "a");
            WriteFile("b.txt", "b");

            Run(new AWFileHandling(), Order(Param("Copy", "a.txt", "a2.txt", "CreateErrorFile"),
                Param("Move", "b.txt", "b2.txt", "Continue")));

            Assert.Equal("JobCompleted", m_finalEvent);
            Assert.Equal(ExecutionStatus.Completed, m_finalArgs.Status.StatusValue);
            Assert.True(File.Exists(PathOf("a.txt")));
            Assert.Equal("a", File.ReadAllText(PathOf("a2.txt")));
            Assert.False(File.Exists(PathOf("b.txt")));
            Assert.Equal("b", File.ReadAllText(PathOf("b2.txt")));
        }

        [Fact]
        public void FailedCreateErrorFileParameterRollsBackAndFails()
        {
            WriteFile("a.txt", "a");
            WriteFile("c.txt", "c");

            // The second copy fails in the CreateErrorFile group. The test expects a2.txt, copied
            // before that failure, to be undone, and the Continue parameter not to leave c2.txt
            // behind.
            Run(new AWFileHandling(), Order(Param("Copy", "a.txt", "a2.txt", "CreateErrorFile"),
                Param("Copy", "missing.txt", "m2.txt", "CreateErrorFile"),
                Param("Copy", "c.txt", "c2.txt", "Continue")));

            Assert.Equal("JobFailed", m_finalEvent);
            // The failure description names the full path of the missing source.
            Assert.Contains(PathOf("missing.txt"), m_finalArgs.Status.StatusDescription);
            Assert.False(File.Exists(PathOf("a2.txt")));
            Assert.False(File.Exists(PathOf("c2.txt")));
        }

        [Fact]
        public void FailedContinueParameterStillCompletes()
        {
            WriteFile("a.txt", "a");

            // Under Continue the missing source is passed over, and the Move after it still runs.
            Run(new AWFileHandling(), Order(Param("Copy", "missing.txt", "m2.txt", "Continue"),
                Param("Move", "a.txt", "a2.txt", "Continue")));

            Assert.Equal("JobCompleted", m_finalEvent);
            Assert.True(File.Exists(PathOf("a2.txt")));
        }

        /// <summary>
        /// One case has an unknown action; the other has an empty destination.
        /// </summary>
        [Theory]
        [InlineData("Delete", "a2.txt")]
        [InlineData("Copy", "")]
        public void InvalidParameterFailsVerification(string action, string destination)
        {
            WriteFile("a.txt", "a");

            Run(new AWFileHandling(), Order(Param("Copy", "a.txt", "a3.txt", "CreateErrorFile"),
                Param(action, "a.txt", destination, "Continue")));

            Assert.Equal("JobFailed", m_finalEvent);
            Assert.Contains("Invalid parameter: Action = " + action, m_finalArgs.Status.StatusDescription);
            // The test expects the valid first copy not to have run, so every parameter is
            // verified before any of them executes.
            Assert.False(File.Exists(PathOf("a3.txt")));
        }

        [Fact]
        public void AbortStopsAndUndoesTheCreateErrorFileGroup()
        {
            WriteFile("a.txt", "a");
            WriteFile("b.txt", "b");
            WriteFile("c.txt", "c");
            AWFileHandling engine = new AWFileHandling();

            Run(engine, Order(Param("Copy", "a.txt", "a2.txt", "CreateErrorFile"),
                Param("Copy", "b.txt", "b2.txt", "CreateErrorFile"),
                Param("Copy", "c.txt", "c2.txt", "CreateErrorFile")),
                content => { if (content == PathOf("b.txt")) engine.AbortJob(); });

            Assert.Equal("JobAborted", m_finalEvent);
            Assert.Equal(ExecutionStatus.Aborted, m_finalArgs.Status.StatusValue);
            Assert.False(File.Exists(PathOf("a2.txt")));
            Assert.False(File.Exists(PathOf("b2.txt")));
            Assert.False(File.Exists(PathOf("c2.txt")));
        }

        [Fact]
        public void MissingJobOrderFailsAndSecondStartThrows()
        {
            AWFileHandling engine = new AWFileHandling();

            // none.xml is never written.
            Job job = Run(engine, PathOf("none.xml"));

            Assert.Equal("JobFailed", m_finalEvent);
            Assert.Contains("Not found file, " + PathOf("none.xml") + ".", m_finalArgs.Status.StatusDescription);
            engine.GetCurrentJob(out Job current);
            Assert.Same(job, current);
            // After the final event the engine still holds the same Job, and a second StartJob
            // throws.
            Exception ex = Assert.Throws<Exception>(() => engine.StartJob(new Job()));
            Assert.Contains("Job is in process already.", ex.Message);
        }

        [Fact]
        public void UndoOfMovePutsTheFileBack()
        {
            WriteFile("a.txt", "a");
            // This test calls the handler directly, without an engine.
            JobOrderFileHandler handler = new JobOrderFileHandler();
            Parameter move = new Parameter { Action = "Move", Source = PathOf("a.txt"), Destination = PathOf("a2.txt") };
            string message = string.Empty;

            Assert.True(handler.ExecuteParameter(move, ref message));
            Assert.True(handler.UndoExecuteParameter(move, ref message));

            Assert.Equal("a", File.ReadAllText(PathOf("a.txt")));
            Assert.False(File.Exists(PathOf("a2.txt")));
        }
    }
}
