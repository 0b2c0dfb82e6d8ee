/*
 * Runs a compiled script of clauses against one or more open AutoCAD drawings and reports the
 * messages gathered along the way. ExecuteScript takes script text from a prompt, a chosen .txt
 * file or its caller, compiles it with the ClauseCompiler, and picks the target drawings. It then
 * hands each drawing to a ScriptingProcessor, which locks it, makes it current and runs every
 * clause inside one transaction. Each drawing's deduplicated messages are then moved into a
 * running list. After the last drawing, the current document is set back to the active one and the
 * drained messages are written there.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using User_Functions;

using coreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;

namespace Scripting_Framework
{
    /// <summary>
    /// Subclasses supply what a single clause does, while this base class handles locking, the
    /// transaction and message bookkeeping for each drawing.
    /// </summary>
    public abstract class ScriptingProcessor
    {
        private readonly List<string> MessagesForAllDocument = new List<string>();
        /// <summary>
        /// Maps each message to its 1-based arrival position, so repeats are dropped but the
        /// first-seen order can be rebuilt in PopMessages.
        /// </summary>
        private readonly Dictionary<string, int> MessagesForSingleDocument = new Dictionary<string, int>();

        protected ScriptingProcessor()
        {
        }

        protected abstract void ExecuteClauseOnDocument(Document d, Compiler_Functions.Clause clause);

        public void AddMessage(string msg)
        {
            if (!MessagesForSingleDocument.ContainsKey(msg))
            {
                // For example, adding "a", "b" and then "a" again stores a→1 and b→2, and the
                // second "a" is ignored.
                MessagesForSingleDocument.Add(msg, MessagesForSingleDocument.Count + 1);
            }
        }
        public void PopMessages()
        {
            // Sorting by the stored position restores arrival order, since the dictionary's
            // enumeration order is not relied on.
            foreach (var keyvalue in MessagesForSingleDocument.OrderBy(x => x.Value))
            {
                MessagesForAllDocument.Add(keyvalue.Key);
            }
            // A newline entry separates one drawing's block of messages from the next.
            MessagesForAllDocument.Add("\n");
            MessagesForSingleDocument.Clear();
        }
        public string[] GetMessages()
        {
            // The list is emptied once handed over, so a reused processor reports only its new run.
            var messages = MessagesForAllDocument.ToArray();
            MessagesForAllDocument.Clear();
            return messages;
        }
        /// <summary>
        /// The drawing's messages are popped once its clauses have run.
        /// </summary>
        public void ExecuteClausesOnDocument(Document d, Compiler_Functions.Clause[] clauses)
        {
            // The lock is held for the whole run, covering the transaction and the message pop.
            using (d.LockDocument())
            {
                coreApp.DocumentManager.CurrentDocument = d;
                AddMessage($"####processing {Path.GetFileName(d.Name)}\n");
                // All clauses share this one transaction; if a clause throws, Commit is skipped
                // and disposal discards the drawing's changes, and PopMessages is not reached.
                using (Transaction tr = d.TransactionManager.StartTransaction())
                {
                    foreach (var clause in clauses)
                    {
                        ExecuteClauseOnDocument(d, clause);
                    }
                    d.Editor.Regen();
                    tr.Commit();
                }
                PopMessages();
            }
        }
    }


    public class ScriptingFramework
    {
        /// <summary>
        /// When true, GetAffectedDocuments skips the dialog and targets only the active drawing.
        /// </summary>
        public static bool ExecuteOnlyOnCurrentDocument = false;
        public static void ExecuteScript(Compiler_Functions.ClauseCompiler compiler,ScriptingProcessor processor)
        {
            string path;
            string cmdstring = "File";
            // A cancelled or blank prompt ends the command before anything is compiled.
            if (TryGetUserString(out var input))
            {
                // Typing "File" in any letter case, or accepting the prompt's default, opens the
                // file dialog instead of compiling the text itself.
                if (input.Equals(cmdstring, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!TrySelectFile(out path)) return;
                    if (!TryCompileFile(compiler, path)) return;
                }
                else
                {
                    if (!TryCompileString(compiler, input)) return;
                }

                // The clauses are compiled once and the same array is run on every target drawing.
                Compiler_Functions.Clause[] clauses = compiler.GetClauses();
                var docs = GetAffectedDocuments();
                foreach (var d in docs)
                {
                    processor.ExecuteClausesOnDocument(d, clauses);
                }
                // ExecuteClausesOnDocument switches CurrentDocument to each drawing in turn, so
                // this points it back at the active one before output is written.
                coreApp.DocumentManager.CurrentDocument = coreApp.DocumentManager.MdiActiveDocument;
                foreach (var s in processor.GetMessages())
                {
                    User_Handler.WriteLine(s, coreApp.DocumentManager.MdiActiveDocument);
                }
            }
        }

        /// <summary>
        /// Same flow as the prompting overload, but the script text comes from the caller, with no
        /// prompt or file dialog.
        /// </summary>
        public static void ExecuteScript(Compiler_Functions.ClauseCompiler compiler, ScriptingProcessor processor, string command)
        {
            if (TryCompileString(compiler, command))
            {
                Compiler_Functions.Clause[] clauses = compiler.GetClauses();
                var docs = GetAffectedDocuments();
                foreach (var d in docs)
                {
                    processor.ExecuteClausesOnDocument(d, clauses);
                }
                coreApp.DocumentManager.CurrentDocument = coreApp.DocumentManager.MdiActiveDocument;
                foreach (var s in processor.GetMessages())
                {
                    User_Handler.WriteLine(s, coreApp.DocumentManager.MdiActiveDocument);
                }
            }
        }

        static bool TryGetUserString(out string command) 
        {
            command = string.Empty;
            Document doc = coreApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            string defaultValue = "File";
            PromptStringOptions getstringOp = new PromptStringOptions("Please enter a script string or select a script file : ");
            getstringOp.AllowSpaces = true;
            getstringOp.DefaultValue = defaultValue;
            // With a default in use, pressing Enter on an empty line returns "File".
            getstringOp.UseDefaultValue = true;
            PromptResult getstringRes = ed.GetString(getstringOp);
            if (getstringRes.Status != PromptStatus.OK) return false;
            else
            {
                command = getstringRes.StringResult;
                if (string.IsNullOrWhiteSpace(command)) return false;
                else return true;   
            }
        }
        static bool TrySelectFile(out string filePath)
        {
            filePath = string.Empty;
            OpenFileDialog fileDialog = new OpenFileDialog();
            // Only .txt files are offered in the dialog.
            fileDialog.Filter = "Text Files | *.txt";
            fileDialog.RestoreDirectory = true;
            DialogResult dresult = fileDialog.ShowDialog();
            if (dresult != DialogResult.OK)
            {
                // The dialog is disposed on both the cancel path and the success path.
                fileDialog.Dispose();
                return false;
            }
            filePath = fileDialog.FileName;
            fileDialog.Dispose();
            User_Handler.WriteLine(string.Format("Scripting File Selected : {0}", filePath));
            return true;
        }
        static bool TryCompileFile(Compiler_Functions.ClauseCompiler compiler, string filePath)
        {
            string errorMessage = string.Empty;
            // On failure the compiler's error text is echoed and false stops ExecuteScript.
            var success = compiler.CompileFile(filePath, out errorMessage);
            if (!success)
            {
                User_Handler.WriteLine(string.Format("Error: {0}", errorMessage));
                return false;
            }
            return true;
        }
        static bool TryCompileString(Compiler_Functions.ClauseCompiler compiler, string str)
        {
            string errorMessage = string.Empty;
            var success = compiler.CompileString(str, out errorMessage);
            if (!success)
            {
                User_Handler.WriteLine(string.Format("Error: {0}", errorMessage));
                return false;
            }
            return true;
        }
        static List<Document> GetAffectedDocuments()
        {
            Document doc = coreApp.DocumentManager.MdiActiveDocument;
            if (ExecuteOnlyOnCurrentDocument)
            {
                return new List<Document> { doc };
            }
            // Yes targets every open drawing in DocumentManager order; No targets only the active
            // drawing.
            DialogResult response = MessageBox.Show("Apply rules to all open drawings ?", "Apply to All", MessageBoxButtons.YesNo);
            if (response == DialogResult.Yes)
            {
                List<Document> docs = new List<Document>();
                foreach (Document d in coreApp.DocumentManager)
                {
                    docs.Add(d);
                }
                return docs;
            }
            return new List<Document> { doc };
        }
    }
}
