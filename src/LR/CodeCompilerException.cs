namespace LR.Tools.CodeDomain
{
    using System;
    using System.IO;

    /// <summary>
    /// Thrown when a script does not compile; holds the compiler's errors.
    /// </summary>
    public class CodeCompilerException : Exception
    {
        private readonly string[] m_errors;

        public CodeCompilerException(string fname, string[] errors)
            : base("The script " + fname + " has compile errors.")
        {
            m_errors = errors;
        }

        /// <summary>
        /// Writes each error on its own line as the compiler gives it, e.g.
        /// "upper.cs(4,31): error CS1002: ; expected".
        /// </summary>
        public void Write(TextWriter writer)
        {
            foreach (string error in m_errors) {
                writer.WriteLine(error);
            }
        }
    }
}
