using System;
using System.Collections.Generic;
using System.IO;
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
                Runs.Add(d.Name + ":" + clause.Keyword + " " + string.Join(" ", clause.Arguments));
                AddMessage(clause.Keyword);
            }
        }

        public ScriptingTests()
        {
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
            Assert.Equal("Please enter a script string or select a script file : ####processing typed.dwg\n\nLAYER\n\n\n", output);
            Assert.Equal(new[] { "typed.dwg:LAYER walls red" }, processor.Runs);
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
            Assert.Equal("####processing caller.dwg\n\nSECOND\n\n\n", output);
            Assert.Equal(new[] { "caller.dwg:FIRST a", "caller.dwg:SECOND b" }, processor.Runs);
        }
    }
}
