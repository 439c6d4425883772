namespace LR.IO
{
    using System;
    using System.Collections;
    using System.IO;

    /// <summary>
    /// Expands file patterns such as "notes.txt", "*.log" or "data/*.txt"; the wildcards '*' and
    /// '?' apply to the file part only.
    /// </summary>
    public class DirectoryScanner
    {
        private readonly string[] m_fileNames;

        /// <summary>
        /// Collects, for each pattern in the order given, the files it matches sorted by name.
        /// Each name keeps the directory part as it was typed; a pattern that matches nothing,
        /// or names a directory that does not exist, adds nothing.
        /// </summary>
        public DirectoryScanner(string[] patterns)
        {
            ArrayList names = new ArrayList();
            char[] separators = new char[] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar};

            foreach (string pattern in patterns) {
                string prefix = pattern.Substring(0, pattern.LastIndexOfAny(separators) + 1);
                string dir = prefix.Length > 0 ? prefix : ".";
                if (!Directory.Exists(dir)) {
                    continue;
                }

                string[] found = Directory.GetFiles(dir, pattern.Substring(prefix.Length));
                for (int i = 0; i < found.Length; ++i) {
                    found[i] = prefix + Path.GetFileName(found[i]);
                }
                Array.Sort(found, StringComparer.Ordinal);
                names.AddRange(found);
            }

            m_fileNames = (string[])names.ToArray(typeof(string));
        }

        /// <summary>
        /// The matched file names, in the order they are to be read.
        /// </summary>
        public string[] FileNames
        {
            get {
                return (m_fileNames);
            }
        }
    }
}
