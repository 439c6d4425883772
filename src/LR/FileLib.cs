namespace LR.IO
{
    using System.IO;

    /// <summary>
    /// File helpers.
    /// </summary>
    public static class FileLib
    {
        /// <summary>
        /// Opens the named file for reading text; the caller closes the reader.
        /// </summary>
        public static TextReader OpenTextFileForRead(string fname)
        {
            return (new StreamReader(fname));
        }
    }
}
