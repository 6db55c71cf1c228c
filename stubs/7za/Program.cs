// Stand-in for the 7-Zip console archiver (7za.exe): the "a" (add) and "x" (extract with paths)
// commands as ZipService calls them, over the framework's zip classes. Exit codes are 7-Zip's:
// 0 no error, 1 warning (e.g. a named file is missing), 2 fatal error, 7 command-line error.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace SevenZa
{
    internal static class Program
    {
        private const int NoError = 0, Warning = 1, FatalError = 2, CommandLineError = 7;

        private static int Main(string[] args)
        {
            // Only -o is read; other switches (-r, -t, -y, -p) are ignored here, unlike 7-Zip,
            // which acts on them.
            var names = args.Skip(1).Where(a => !a.StartsWith("-")).ToList();
            var output = args.Where(a => a.StartsWith("-o")).Select(a => a.Substring(2)).LastOrDefault() ?? ".";
            if (args.Length == 0 || names.Count == 0)
            {
                Console.Error.WriteLine("Command Line Error: an archive name is needed.");
                return CommandLineError;
            }
            try
            {
                switch (args[0].ToLowerInvariant())
                {
                    case "a": return Add(names[0], names.Skip(1));
                    case "x": return Extract(names[0], output, names.Skip(1).ToList());
                    // Commands other than a and x (e, l, t, d) give the command-line error here;
                    // 7-Zip runs them.
                    default:
                        Console.Error.WriteLine("Command Line Error: unsupported command " + args[0]);
                        return CommandLineError;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidDataException)
            {
                Console.Error.WriteLine("ERROR: " + e.Message);
                return FatalError;
            }
        }

        /// <summary>
        /// A folder is stored under its own name, "folder\*" stores the folder's contents at the
        /// archive's root, a file under its name. An existing archive is updated.
        /// </summary>
        private static int Add(string archive, IEnumerable<string> items)
        {
            var entries = new List<KeyValuePair<string, string>>();
            int result = NoError;
            foreach (var item in items.Select(i => i.Replace('\\', Path.DirectorySeparatorChar)))
            {
                string name = Path.GetFileName(item);
                if (name.IndexOfAny(new[] { '*', '?' }) >= 0)
                {
                    string folder = Path.GetDirectoryName(item);
                    folder = string.IsNullOrEmpty(folder) ? "." : folder;
                    var pattern = Wildcard(name);
                    foreach (var path in Directory.GetFileSystemEntries(folder).Where(p => pattern.IsMatch(Path.GetFileName(p))))
                        Collect(path, Path.GetFileName(path), entries);
                }
                else if (Directory.Exists(item) || File.Exists(item))
                {
                    Collect(item, Path.GetFileName(item.TrimEnd(Path.DirectorySeparatorChar)), entries);
                }
                else
                {
                    Console.Error.WriteLine("WARNING: cannot find " + item);
                    result = Warning;
                }
            }
            // Always writes zip whatever the name, unlike 7-Zip, which picks the format from -t or
            // the extension.
            using (var zip = ZipFile.Open(archive, ZipArchiveMode.Update))
            {
                foreach (var entry in entries)
                {
                    var existing = zip.GetEntry(entry.Key);
                    if (existing != null) existing.Delete();
                    zip.CreateEntryFromFile(entry.Value, entry.Key);
                }
            }
            return result;
        }

        private static void Collect(string path, string entryName, List<KeyValuePair<string, string>> entries)
        {
            if (File.Exists(path))
            {
                entries.Add(new KeyValuePair<string, string>(entryName, path));
                return;
            }
            foreach (var child in Directory.GetFileSystemEntries(path))
                Collect(child, entryName + "/" + Path.GetFileName(child), entries);
        }

        /// <summary>
        /// Extracts with folder paths into output; names after the archive filter by file name
        /// ("*.*" as in 7-Zip: names holding a dot). Existing files are overwritten.
        /// </summary>
        private static int Extract(string archive, string output, List<string> filters)
        {
            if (!File.Exists(archive))
            {
                Console.Error.WriteLine("ERROR: cannot find archive " + archive);
                return FatalError;
            }
            var patterns = filters.Select(Wildcard).ToList();
            using (var zip = ZipFile.OpenRead(archive))
            {
                foreach (var entry in zip.Entries.Where(e => e.Name.Length > 0))
                {
                    if (patterns.Count > 0 && !patterns.Any(p => p.IsMatch(entry.Name))) continue;
                    string target = Path.Combine(output, entry.FullName.Replace('/', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // Overwrites without asking, unlike 7-Zip, which prompts unless -y or -ao is
                    // given.
                    entry.ExtractToFile(target, true);
                }
            }
            return NoError;
        }

        private static Regex Wildcard(string pattern)
        {
            return new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
        }
    }
}
