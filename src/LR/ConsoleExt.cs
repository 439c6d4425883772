namespace LR.Tools
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// Writer behind an application's StdOut and StdErr: every overload of Write and WriteLine
    /// ends in the console writer it was created over.
    /// </summary>
    public class ConsoleExt : TextWriter
    {
        private readonly TextWriter m_writer;

        public ConsoleExt(TextWriter writer)
        {
            m_writer = writer;
        }

        public override Encoding Encoding
        {
            get {
                return (m_writer.Encoding);
            }
        }

        public override void Write(char value)
        {
            m_writer.Write(value);
        }

        public override void Write(string value)
        {
            m_writer.Write(value);
        }

        public override void Flush()
        {
            m_writer.Flush();
        }
    }
}
