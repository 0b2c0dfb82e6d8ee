using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Compiler_Functions;
using Scripting_Framework;
using coreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Example
{
    // The caller's part: reports each clause on each drawing.
    class ReportingProcessor : ScriptingProcessor
    {
        protected override void ExecuteClauseOnDocument(Document d, Clause clause)
        {
            AddMessage(string.Join(" ", new[] { clause.Keyword }.Concat(clause.Arguments)));
        }
    }

    // The host's part: opens the drawings named on the command line, then runs the script as a
    // plug-in's command would.
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            foreach (var name in args)
            {
                coreApp.DocumentManager.Open(name);
            }
            ScriptingFramework.ExecuteScript(new ClauseCompiler(), new ReportingProcessor());
        }
    }
}
