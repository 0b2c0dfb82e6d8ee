/*
 * Turns script text, read from a file or passed in directly, into clauses: one per non-blank line,
 * with the keyword first and the arguments after. CompileFile reads the file and hands its text to
 * CompileString. Each CompileString call replaces the stored clauses, and GetClauses returns those
 * of the latest compile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Compiler_Functions
{
    /// <summary>
    /// One script line: its first word is the keyword, the rest its arguments.
    /// </summary>
    public class Clause
    {
        public Clause(string keyword, string[] arguments)
        {
            Keyword = keyword;
            Arguments = arguments;
        }

        public string Keyword { get; }
        public string[] Arguments { get; }
    }

    public class ClauseCompiler
    {
        private Clause[] Clauses = new Clause[0];

        public bool CompileFile(string filePath, out string errorMessage)
        {
            string text;
            try
            {
                text = File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                // A failed read returns before CompileString runs, so the clauses of an earlier
                // compile stay in place.
                errorMessage = ex.Message;
                return false;
            }
            return CompileString(text, out errorMessage);
        }

        // Each non-blank line is one clause; words are split on spaces and tabs.
        public bool CompileString(string text, out string errorMessage)
        {
            errorMessage = string.Empty;
            var clauses = new List<Clause>();
            foreach (var line in text.Split('\n'))
            {
                // Splitting on '\r' too drops the carriage return that CRLF line ends leave. A
                // line of only spaces, tabs or '\r', such as " \t", gives no words and is skipped.
                var words = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0)
                {
                    clauses.Add(new Clause(words[0], words.Skip(1).ToArray()));
                }
            }
            // Stored before the empty check, so a script with no clause still clears the clauses
            // of an earlier compile.
            Clauses = clauses.ToArray();
            if (Clauses.Length == 0)
            {
                errorMessage = "The script holds no clause.";
                return false;
            }
            return true;
        }

        public Clause[] GetClauses()
        {
            return Clauses;
        }
    }
}
