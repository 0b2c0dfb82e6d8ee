using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Compiler_Functions;
using Scripting_Framework;
using Xunit;
using coreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Tests
{
    // One class: the tests share the console and the stand-in host's drawings.
    public class ScriptingTests
    {
        // The caller's part: records each clause it runs and reports it.
        class RecordingProcessor : ScriptingProcessor
        {
            public readonly List<string> Runs = new List<string>();

            protected override void ExecuteClauseOnDocument(Document d, Clause clause)
            {
                // Throws before recording or reporting anything, so a test can check what a
                // failing clause leaves behind.
                if (clause.Keyword == "FAIL") throw new InvalidOperationException();
                Runs.Add(d.Name + ":" + clause.Keyword + " " + string.Join(" ", clause.Arguments));
                AddMessage(clause.Keyword);
            }
        }

        public ScriptingTests()
        {
            // xUnit builds a new instance for each test, so this static flag is set before every
            // test runs.
            ScriptingFramework.ExecuteOnlyOnCurrentDocument = true;
        }

        // Runs the action with the given command-line input and returns what it printed.
        static string Run(string input, Action action)
        {
            var output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            action();
            return output.ToString();
        }

        [Fact]
        public void TypedScriptRunsOnActiveDrawingAndPrintsItsBlock()
        {
            coreApp.DocumentManager.Open("other.dwg");
            var doc = coreApp.DocumentManager.Open("typed.dwg");
            var processor = new RecordingProcessor();
            string output = Run("LAYER walls red\n", () => ScriptingFramework.ExecuteScript(new ClauseCompiler(), processor));
            // Expected output is the prompt, the "####processing" header, the clause's message and
            // the trailing line ends. Input "LAYER walls red" is run whole, spaces included.
            Assert.Equal("Please enter a script string or select a script file : ####processing typed.dwg\n\nLAYER\n\n\n", output);
            Assert.Equal(new[] { "typed.dwg:LAYER walls red" }, processor.Runs);
            // One successful run on one drawing gives exactly one commit.
            Assert.Equal(1, doc.TransactionManager.CommitCount);
        }

        [Fact]
        public void CallerScriptRunsAndReusedProcessorPrintsOnlyItsNewRun()
        {
            coreApp.DocumentManager.Open("caller.dwg");
            var processor = new RecordingProcessor();
            var compiler = new ClauseCompiler();
            Run("", () => ScriptingFramework.ExecuteScript(compiler, processor, "FIRST a"));
            string output = Run("", () => ScriptingFramework.ExecuteScript(compiler, processor, "SECOND b"));
            // The processor is reused, yet this output holds only SECOND, while Runs below keeps
            // both runs.
            Assert.Equal("####processing caller.dwg\n\nSECOND\n\n\n", output);
            Assert.Equal(new[] { "caller.dwg:FIRST a", "caller.dwg:SECOND b" }, processor.Runs);
        }

        [Fact]
        public void ScriptFileCompilesIntoClausesAndMissingFileFails()
        {
            string path = Path.GetTempFileName();
            // Mixes a CRLF end, an empty line, a whitespace-only line and a tab separator. Only
            // the two worded lines become clauses.
            File.WriteAllText(path, "LAYER walls red\r\n\r\n \t\nPURGE\tall");
            var compiler = new ClauseCompiler();
            Assert.True(compiler.CompileFile(path, out _));
            // Deleted before GetClauses is called, which shows the clauses were already held in
            // memory.
            File.Delete(path);
            Assert.Equal(new[] { "LAYER walls,red", "PURGE all" }, compiler.GetClauses().Select(c => c.Keyword + " " + string.Join(",", c.Arguments)));
            Assert.False(compiler.CompileFile(path + ".missing", out string error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ScriptWithoutClauseOrBlankOrEndedEntryRunsNothing()
        {
            coreApp.DocumentManager.Open("errors.dwg");
            var processor = new RecordingProcessor();
            string prompt = "Please enter a script string or select a script file : ";
            // " \n\t" compiles to no clause, so the output starts with an error.
            Assert.StartsWith("Error: ", Run("", () => ScriptingFramework.ExecuteScript(new ClauseCompiler(), processor, " \n\t")));
            // A blank entry prints only the prompt and runs nothing.
            Assert.Equal(prompt, Run(" \n", () => ScriptingFramework.ExecuteScript(new ClauseCompiler(), processor)));
            // Empty input makes ReadLine return null, which the stub reports as Cancel.
            Assert.Equal(prompt, Run("", () => ScriptingFramework.ExecuteScript(new ClauseCompiler(), processor)));
            Assert.Empty(processor.Runs);
            Assert.Empty(processor.GetMessages());
        }

        [Fact]
        public void MessagesKeepFirstSeenOrderOnceWithBlankLineBetweenDrawings()
        {
            var compiler = new ClauseCompiler();
            compiler.CompileString("B\nA\nB", out _);
            var processor = new RecordingProcessor();
            processor.ExecuteClausesOnDocument(coreApp.DocumentManager.Open("one.dwg"), compiler.GetClauses());
            processor.ExecuteClausesOnDocument(coreApp.DocumentManager.Open("two.dwg"), compiler.GetClauses());
            // "B" is reported once per drawing even though the script holds it twice. Each
            // drawing's messages open with its header and close with "\n".
            Assert.Equal(new[] { "####processing one.dwg\n", "B", "A", "\n", "####processing two.dwg\n", "B", "A", "\n" }, processor.GetMessages());
        }

        [Fact]
        public void ThrowingClauseLeavesTransactionUncommitted()
        {
            var doc = coreApp.DocumentManager.Open("failing.dwg");
            Assert.Throws<InvalidOperationException>(() => ScriptingFramework.ExecuteScript(new ClauseCompiler(), new RecordingProcessor(), "LAYER a\nFAIL"));
            // The clause before FAIL ran, but the exception left the drawing with no commit.
            Assert.Equal(0, doc.TransactionManager.CommitCount);
        }
    }
}
