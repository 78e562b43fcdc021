/*
 * Runs one write-then-read round trip through XHelper. It builds a Note, writes it as XML into the
 * folder named by the only argument, and prints the raw file. It then reads the file back into a
 * new Note and prints its fields. Exit code 1 means a wrong argument count or a failed write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pro.Serialization.Control;
using Pro.Serialization.Utility;

namespace Pro.Serialization.Example
{
    public class Note
    {
        [Trait]
        public string Title { get; set; }

        [Trait]
        public int Priority { get; set; }

        [Collection]
        public List<string> Tags { get; set; }
    }

    /// <summary>
    /// Writes a note to an XML file in the folder given on the command line, reads it back and
    /// prints what it read.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: Example <folder>");
                return 1;
            }

            // Creates the folder and any missing parents; an existing folder is left as it is.
            Directory.CreateDirectory(args[0]);
            var file = Path.Combine(args[0], "note.xml");
            var note = new Note { Title = "Groceries", Priority = 2, Tags = new List<string> { "home", "weekly" } };

            // The write result is tested directly as a condition, so a failure ends the run before
            // anything is read.
            if (!XHelper.WriteFile(file, note))
            {
                Console.Error.WriteLine($"Could not write {file}");
                return 1;
            }

            Console.WriteLine($"Wrote {file}:");
            Console.WriteLine(File.ReadAllText(file));

            var read = XHelper.ReadFile<Note>(file);
            Console.WriteLine($"Read back: Title={read.Title}, Priority={read.Priority}, Tags=[{string.Join(", ", read.Tags)}]");
            return 0;
        }
    }
}
