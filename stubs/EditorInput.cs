// A stand-in for AutoCAD Civil 3D's .NET API, AutoCAD's command line: messages go to standard output, and each
// prompt prints its message and reads one line of standard input. An entity is picked by typing its name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK, Keyword, Cancel, None }

    public class KeywordCollection : List<string>
    {
        public string Default { get; set; }

        // a keyword typed whole or by its capital letters, case ignored; null for none
        internal string Find(string input) => this.FirstOrDefault(keyword =>
            input.Equals(keyword, StringComparison.OrdinalIgnoreCase) ||
            input.Equals(new string(keyword.Where(char.IsUpper).ToArray()), StringComparison.OrdinalIgnoreCase));
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        internal readonly List<Type> AllowedClasses = new List<Type>();
        internal string RejectMessage;

        public PromptEntityOptions(string message) : base(message) { }
        public void SetRejectMessage(string message) { RejectMessage = message; }
        /// <summary>
        /// exactMatch is ignored here, so instances of derived classes are always accepted, whereas
        /// AutoCAD accepts only the exact class when exactMatch is true.
        /// </summary>
        public void AddAllowedClass(Type type, bool exactMatch) { AllowedClasses.Add(type); }
    }

    public class PromptDoubleOptions : PromptOptions
    {
        public PromptDoubleOptions(string message) : base(message) { }
        public double DefaultValue { get; set; }
        public bool AllowNegative { get; set; } = true;
        public bool AllowZero { get; set; } = true;
        public bool UseDefaultValue { get; set; }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message, string globalKeywords) : base(message)
        {
            Keywords.AddRange(globalKeywords.Split(' '));
        }
    }

    public class PromptResult
    {
        public PromptStatus Status { get; internal set; }
        public string StringResult { get; internal set; }
    }

    public class PromptEntityResult : PromptResult
    {
        public ObjectId ObjectId { get; internal set; }
    }

    public class PromptDoubleResult : PromptResult
    {
        public double Value { get; internal set; }
    }

    public class Editor
    {
        private readonly Database database;
        internal Editor(Database database) { this.database = database; }

        public void WriteMessage(string message) { Console.Write(message); }

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            string keywords = options.AppendKeywordsToMessage ? " [" + string.Join("/", options.Keywords) + "]: " : "";
            for (; ; )
            {
                string input = Read(options.Message + keywords);
                if (input == null) return new PromptEntityResult { Status = PromptStatus.Cancel };
                if (input == "") return new PromptEntityResult { Status = PromptStatus.None };
                string keyword = options.Keywords.Find(input);
                if (keyword != null) return new PromptEntityResult { Status = PromptStatus.Keyword, StringResult = keyword };

                // Only Civil 3D parts in the pipe networks can be picked here; AutoCAD lets any
                // entity in the drawing be selected and then checks it against the allowed
                // classes.
                Part part = database.Networks.SelectMany(network => network.Parts)
                    .FirstOrDefault(p => p.Name.Equals(input, StringComparison.OrdinalIgnoreCase));
                if (part == null)
                    WriteMessage("\n*Invalid selection*");
                else if (!options.AllowedClasses.Any(type => type.IsInstanceOfType(part)))
                    WriteMessage(options.RejectMessage);
                else
                    return new PromptEntityResult { Status = PromptStatus.OK, ObjectId = new ObjectId(part) };
            }
        }

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            string defaultValue = options.UseDefaultValue ? " <" + options.DefaultValue.ToString("0.0000", CultureInfo.InvariantCulture) + ">" : "";
            for (; ; )
            {
                string input = Read(options.Message + defaultValue + ": ");
                double value;
                if (input == null) return new PromptDoubleResult { Status = PromptStatus.Cancel };
                if (input == "")
                    return options.UseDefaultValue
                        ? new PromptDoubleResult { Status = PromptStatus.OK, Value = options.DefaultValue }
                        : new PromptDoubleResult { Status = PromptStatus.None };
                if (!double.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    WriteMessage("\nRequires numeric value.");
                else if (value < 0 && !options.AllowNegative)
                    WriteMessage("\nValue must be positive.");
                else if (value == 0 && !options.AllowZero)
                    WriteMessage("\nValue must be nonzero.");
                else
                    return new PromptDoubleResult { Status = PromptStatus.OK, Value = value };
            }
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            string defaultValue = options.Keywords.Default != null ? " <" + options.Keywords.Default + ">" : "";
            for (; ; )
            {
                string input = Read(options.Message + defaultValue + ": ");
                if (input == null) return new PromptResult { Status = PromptStatus.Cancel };
                string keyword = input == "" ? options.Keywords.Default : options.Keywords.Find(input);
                if (keyword != null) return new PromptResult { Status = PromptStatus.OK, StringResult = keyword };
                WriteMessage("\nInvalid option keyword.");
            }
        }

        private static string Read(string prompt)
        {
            Console.Write(prompt);
            string line = Console.ReadLine();
            return line == null ? null : line.Trim();
        }
    }
}
