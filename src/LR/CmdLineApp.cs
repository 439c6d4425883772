namespace LR.App
{
    using System;
    using System.Collections;
    using System.IO;
    using LR.Tools;

    /// <summary>
    /// Base class of a command-line application: it declares the options, parses the command
    /// line, prints the usage on a bad one, and then runs Main.
    /// </summary>
    public abstract class CmdLineApp
    {
        public readonly ConsoleExt StdOut = new ConsoleExt(Console.Out);

        public readonly ConsoleExt StdErr = new ConsoleExt(Console.Error);

        /// <summary>
        /// The console's input; always the same instance.
        /// </summary>
        public readonly TextReader StdIn = Console.In;

        /// <summary>
        /// The arguments after the last option.
        /// </summary>
        protected string[] m_opttail;

        /// <summary>
        /// The declared options, in the order they were added.
        /// </summary>
        private readonly ArrayList m_options = new ArrayList();

        /// <summary>
        /// Declares an option. A flag has no value; a value option given twice keeps the last.
        /// </summary>
        protected void AddCmdLineOption(string name, char shortName, bool hasValue, bool required,
                string defaultValue, string syntax, string description)
        {
            m_options.Add(new CmdLineOption(name, shortName, hasValue, required, defaultValue,
                    syntax, description));
        }

        /// <summary>
        /// Declares an option with a value that may be given many times.
        /// </summary>
        protected void AddCmdLineOptionStar(string name, char shortName, string syntax,
                string description)
        {
            AddCmdLineOption(name, shortName, true, false, null, syntax, description);
        }

        /// <summary>
        /// Parses the command line and runs Main. A bad command line prints what is wrong and
        /// the usage to StdErr and returns 2 without running Main.
        /// </summary>
        /// <returns>
        /// The exit code.
        /// </returns>
        public int Enter(string[] args)
        {
            string error = ParseCmdLine(args);
            if (error != null) {
                StdErr.WriteLine(error);
                WriteUsage();
                return (2);
            }

            if (!AdjustCmdLineOptions()) {
                return (1);
            }

            return (Main());
        }

        public string GetOption(char shortName)
        {
            CmdLineOption option = FindOption(shortName);
            if (option.m_values.Count == 0) {
                return (option.m_defaultValue);
            }

            return ((string)option.m_values[option.m_values.Count - 1]);
        }

        public string[] GetOptionStar(char shortName)
        {
            return ((string[])FindOption(shortName).m_values.ToArray(typeof(string)));
        }

        public bool IsOptionSet(char shortName)
        {
            return (FindOption(shortName).m_values.Count > 0);
        }

        protected virtual string[] UsageLines
        {
            get {
                return (new string[0]);
            }
        }

        protected virtual string[] UsageLinesAfter
        {
            get {
                return (new string[0]);
            }
        }

        /// <summary>
        /// Called after parsing, before Main.
        /// </summary>
        /// <returns>
        /// true if all is ok, false if there is a configuration error.
        /// </returns>
        protected virtual bool AdjustCmdLineOptions()
        {
            return (true);
        }

        protected abstract int Main();

        /// <summary>
        /// Reads "-c value", "--class value", "--class=value" and flags such as "-t" up to the
        /// first argument that is not an option, and keeps the rest in m_opttail.
        /// </summary>
        /// <returns>
        /// null if the command line is good, else what is wrong with it.
        /// </returns>
        private string ParseCmdLine(string[] args)
        {
            int i = 0;
            for (; i < args.Length && args[i].Length > 1 && args[i][0] == '-'; ++i) {
                string arg = args[i];
                string value = null;
                CmdLineOption option = null;
                if (arg.StartsWith("--")) {
                    string name = arg.Substring(2);
                    int idx = name.IndexOf('=');
                    if (idx >= 0) {
                        value = name.Substring(idx + 1);
                        name = name.Substring(0, idx);
                    }
                    foreach (CmdLineOption o in m_options) {
                        if (o.m_name == name) {
                            option = o;
                        }
                    }
                } else if (arg.Length == 2) {
                    option = FindOption(arg[1]);
                }

                if (option == null) {
                    return ("unknown option: " + arg);
                }
                if (!option.m_hasValue) {
                    if (value != null) {
                        return ("option " + arg + " takes no value");
                    }
                    value = "";
                } else if (value == null) {
                    if (++i >= args.Length) {
                        return ("option " + arg + " needs a value");
                    }
                    value = args[i];
                }
                option.m_values.Add(value);
            }

            m_opttail = new string[args.Length - i];
            Array.Copy(args, i, m_opttail, 0, m_opttail.Length);

            foreach (CmdLineOption o in m_options) {
                if (o.m_required && o.m_values.Count == 0) {
                    return ("missing option: " + o.m_syntax);
                }
            }
            return (null);
        }

        private CmdLineOption FindOption(char shortName)
        {
            foreach (CmdLineOption o in m_options) {
                if (o.m_shortName == shortName) {
                    return (o);
                }
            }
            return (null);
        }

        private void WriteUsage()
        {
            foreach (string line in UsageLines) {
                StdErr.WriteLine(line);
            }
            foreach (CmdLineOption o in m_options) {
                StdErr.WriteLine("  {0,-12} {1}", o.m_syntax, o.m_description);
            }
            foreach (string line in UsageLinesAfter) {
                StdErr.WriteLine(line);
            }
        }

        /// <summary>
        /// A declared option and the values given for it; a flag holds "" each time it is set.
        /// </summary>
        private class CmdLineOption
        {
            internal readonly string m_name;
            internal readonly char m_shortName;
            internal readonly bool m_hasValue;
            internal readonly bool m_required;
            internal readonly string m_defaultValue;
            internal readonly string m_syntax;
            internal readonly string m_description;
            internal readonly ArrayList m_values = new ArrayList();

            internal CmdLineOption(string name, char shortName, bool hasValue, bool required,
                    string defaultValue, string syntax, string description)
            {
                m_name = name;
                m_shortName = shortName;
                m_hasValue = hasValue;
                m_required = required;
                m_defaultValue = defaultValue;
                m_syntax = syntax;
                m_description = description;
            }
        }
    }
}
