// Stand-in for the CAD host's .NET API: only the members that src/ and example/ call. The host
// program is not rebuilt; drawings are names, and the command line is the console.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        internal Document(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public EditorInput.Editor Editor { get; } = new EditorInput.Editor();
        public DatabaseServices.TransactionManager TransactionManager { get; } = new DatabaseServices.TransactionManager();

        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }
    }

    public class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class DocumentCollection : IEnumerable
    {
        private readonly List<Document> Documents = new List<Document>();

        public Document CurrentDocument { get; set; }
        public Document MdiActiveDocument { get; private set; }

        // Adds a drawing of that name and makes it the active one.
        public Document Open(string fileName)
        {
            var doc = new Document(fileName);
            Documents.Add(doc);
            MdiActiveDocument = CurrentDocument = doc;
            return doc;
        }

        public IEnumerator GetEnumerator()
        {
            return Documents.GetEnumerator();
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class TransactionManager
    {
        // Commits made through this manager, so a caller can see that a failed run kept nothing.
        public int CommitCount { get; internal set; }

        public Transaction StartTransaction()
        {
            return new Transaction(this);
        }
    }

    // A transaction disposed without a commit is dropped.
    public class Transaction : IDisposable
    {
        private readonly TransactionManager Manager;

        internal Transaction(TransactionManager manager)
        {
            Manager = manager;
        }

        public void Commit()
        {
            Manager.CommitCount++;
        }

        public void Dispose()
        {
        }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        Cancel
    }

    public class PromptStringOptions
    {
        public PromptStringOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; }
        public bool UseDefaultValue { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    // The command line: the console.
    public class Editor
    {
        public PromptResult GetString(PromptStringOptions options)
        {
            Console.Write(options.Message);
            string line = Console.ReadLine();
            if (line == null) return new PromptResult(PromptStatus.Cancel, null);
            if (line.Length == 0 && options.UseDefaultValue) line = options.DefaultValue;
            if (!options.AllowSpaces && line.Contains(" ")) line = line.Substring(0, line.IndexOf(' '));
            return new PromptResult(PromptStatus.OK, line);
        }

        public void WriteMessage(string message)
        {
            Console.Write(message);
        }

        // There is no display to regenerate.
        public void Regen()
        {
        }
    }
}
