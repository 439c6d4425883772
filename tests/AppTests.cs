/*
 * Tests TextTransform end to end by running its built program as a child process in a fresh
 * temporary folder, where each test first writes its scripts and input files. Run passes the
 * arguments and standard input, returns standard output with line ends normalized, and leaves the
 * error text and exit code of that last run in fields for the asserts. The Script helper builds
 * small script classes whose OnBeforeLine prints one expression per line. Dispose removes the
 * folder and all it holds.
 */
namespace Shell.NET.TextTransform.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;
    using Xunit;

    /// <summary>
    /// Runs the built TextTransform program as its users do, in a folder of its own with the
    /// scripts and input files each test writes there.
    /// </summary>
    public class AppTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own empty folder.
        /// </summary>
        private readonly string m_dir = Directory.CreateTempSubdirectory("tt").FullName;

        private int m_exitCode;

        private string m_stdErr;

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void TransformsFilesByPattern()
        {
            // The string pattern is expected to match "Hello world" while the Regex with "^h" is
            // not, and both handlers run on "hello there".
            Write("t.cs", "using System.Text.RegularExpressions;\n"
                    + "public class Main : Shell.NET.TextTransform.Processor {\n"
                    + "  public Main(LR.App.CmdLineApp app) : base(app) {\n"
                    + "    AddHandler(\"^hello\", Greet);\n"
                    + "    AddHandler(new Regex(@\"^h(\\w+)\"), Rest);\n"
                    + "  }\n"
                    + "  void Greet() { StdOut.WriteLine(\"greet \" + Filename + \":\" + LineNo); }\n"
                    + "  void Rest(Regex r, Match m) { StdOut.WriteLine(\"rest \" + m.Groups[1]); }\n"
                    + "  protected override void OnBegin() { StdOut.WriteLine(\"begin\"); }\n"
                    + "  protected override void OnEnd() { StdOut.WriteLine(\"end\"); }\n"
                    + "  protected override void OnNoMatch() { StdOut.WriteLine(\"none \" + Line); }\n"
                    + "  protected override void OnCompleted() { StdOut.WriteLine(\"completed\"); }\n"
                    + "}\n");
            Write("data/a.txt", "Hello world\n---\n");
            Write("data/b.txt", "hello there\n");
            Write("data/c.log", "hello log\n");

            Assert.Equal("begin\ngreet data/a.txt:1\nnone ---\nend\n"
                    + "begin\ngreet data/b.txt:3\nrest ello\nend\ncompleted\n",
                    Run("hello stdin\n", "-s", "t.cs", "data/*.txt", "missing*.txt"));
            Assert.Equal("", m_stdErr);
            Assert.Equal(0, m_exitCode);
        }

        [Fact]
        public void TransformsStandardInput()
        {
            Write("echo.cs", Script("Main", "Filename + LineNo + Line",
                    "  protected override void OnCompleted() { StdOut.WriteLine(\"completed\"); }\n"));

            // Standard input is reported with the file name "-" and lines numbered from 1.
            Assert.Equal("-1a\n-2b\n", Run("a\nb\n", "-s", "echo.cs"));
            Assert.Equal(0, m_exitCode);
        }

        [Fact]
        public void SplitsFields()
        {
            Write("fields.cs", Script("Main", "string.Join(\"|\", Fields)"));
            string input = "  a  b\tc \nx, y,,z,\n";

            // By default, fields are split on runs of white space and ends are trimmed, so "  a
            // b\tc " gives a, b and c.
            Assert.Equal("a|b|c\nx,|y,,z,\n", Run(input, "-s", "fields.cs"));
            // With "-f ," the comma splits and spaces around fields are trimmed, so "x, y,,z,"
            // gives x, y, an empty field and z.
            Assert.Equal("a  b\tc\nx|y||z\n", Run(input, "-s", "fields.cs", "-f", ","));
            // With -t, each white-space character splits, so the two leading spaces give two empty
            // fields.
            Assert.Equal("||a||b|c\nx,|y,,z,\n", Run(input, "-s", "fields.cs", "-t"));
        }

        [Fact]
        public void ChoosesScriptsAndClass()
        {
            Write("one.cs", Script("Main", "\"one:\" + Line"));
            Write("two.cs", Script("Main", "\"two:\" + Line") + Script("Other", "\"other:\" + Line"));
            Write("TextTransform.cs", Script("Main", "\"default:\" + Line"));

            // A short and a long script option can be mixed, and each input line goes through the
            // scripts in the order they were given.
            Assert.Equal("one:a\ntwo:a\none:b\ntwo:b\n",
                    Run("a\nb\n", "-s", "one.cs", "--program", "two.cs"));
            Assert.Equal("other:a\n", Run("a\n", "--class=Other", "-s", "two.cs"));
            // With no options, the program loads TextTransform.cs from the working folder.
            Assert.Equal("default:a\n", Run("a\n"));
        }

        [Fact]
        public void ReportsBadScript()
        {
            // Drops the semicolon after the expression, which sits on the script's third line, so
            // the compiler reports CS1002 there.
            Write("bad.cs", Script("Main", "Line").Replace("Line);", "Line)"));

            Assert.Equal("", Run("a\n", "-s", "bad.cs"));
            Assert.Matches(@"^bad\.cs\(3,\d+\): error CS1002: ; expected\n$", m_stdErr.Replace("\r\n", "\n"));
            Assert.Equal(1, m_exitCode);

            Write("good.cs", Script("Main", "Line"));
            Write("plain.cs", "public class Main { public Main(LR.App.CmdLineApp app) {} }\n");
            // A missing file, a missing class and a class that is not a Processor are each
            // expected to end in the general exception message with exit code 1.
            foreach (string[] args in new string[][] {new string[] {"-s", "missing.cs"},
                    new string[] {"-s", "good.cs", "-c", "Nope"}, new string[] {"-s", "plain.cs"}}) {
                Assert.Equal("", Run("a\n", args));
                Assert.StartsWith("Exception occured: ", m_stdErr);
                Assert.Equal(1, m_exitCode);
            }
        }

        [Fact]
        public void PrintsUsageOnBadCommandLine()
        {
            // "-x" is an unknown option and "-c" lacks its value; both give an error, the usage
            // and a non-zero exit code.
            foreach (string arg in new string[] {"-x", "-c"}) {
                Assert.Equal("", Run("", arg));
                Assert.Contains(arg, m_stdErr);
                Assert.Contains("usage: TextTransform [options] filepattern*", m_stdErr);
                Assert.Contains("-s script", m_stdErr);
                Assert.Contains("Notes:", m_stdErr);
                Assert.NotEqual(0, m_exitCode);
            }
        }

        /// <summary>
        /// A script whose class prints the expression line before each line is handled.
        /// </summary>
        private static string Script(string className, string line, string members = "")
        {
            return ("public class " + className + " : Shell.NET.TextTransform.Processor {\n"
                    + "  public " + className + "(LR.App.CmdLineApp app) : base(app) {}\n"
                    + "  protected override void OnBeforeLine() { StdOut.WriteLine(" + line
                    + "); }\n" + members + "}\n");
        }

        private void Write(string fname, string text)
        {
            // Creates subfolders such as "data" that a relative name needs.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(m_dir, fname)));
            File.WriteAllText(Path.Combine(m_dir, fname), text);
        }

        /// <summary>
        /// Runs the program in the test's folder; returns standard output.
        /// </summary>
        private string Run(string stdin, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet");
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "TextTransform.dll"));
            foreach (string arg in args) {
                info.ArgumentList.Add(arg);
            }
            // Relative patterns and the default script resolve against the test's folder.
            info.WorkingDirectory = m_dir;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;

            using (Process process = Process.Start(info)) {
                process.StandardInput.Write(stdin);
                // Closing stdin gives the program end of input, and without it reading stdin would
                // block.
                process.StandardInput.Close();
                // Reading stderr in the background while stdout is read stops a deadlock when
                // either pipe buffer fills.
                Task<string> stdErr = process.StandardError.ReadToEndAsync();
                string stdOut = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                m_stdErr = stdErr.Result;
                m_exitCode = process.ExitCode;
                return (stdOut.Replace("\r\n", "\n"));
            }
        }
    }
}
