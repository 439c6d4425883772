/*
 * Processor is the base class that user scripts derive from to handle input text line by line. A
 * subclass registers regex handlers through AddHandler, then the driver in App calls SetFilename
 * and Begin, ProcessLine for each line, and End for each file, with Completed called once after
 * all files. ProcessLine splits the line into fields, runs OnBeforeLine, tests every handler's
 * regex and runs its callback on a match, calls OnNoMatch if none matched, and finishes with
 * OnAfterLine. The current file, line, fields, regex and match are kept in fields so callbacks can
 * read them through the protected properties. PatternHandler pairs each regex with one of two
 * callback kinds.
 */
namespace Shell.NET.TextTransform
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Text.RegularExpressions;

	using LR.App;
	using LR.Tools;
	
    /// <summary>
    /// Base class for the scripts that process the input lines.
    /// </summary>
	public class Processor
    {
        /// <summary>
        /// Taken from the application in the constructor, so script output goes to the same streams
        /// as the host's.
        /// </summary>
        protected readonly ConsoleExt StdOut;
        
        protected readonly ConsoleExt StdErr;
        
        /// <summary>
        /// Flag if regex matching is case insensitive. Default is true, however the
        /// value 'RegexOptions.Compiled' is also inserted.
        /// </summary>
        private RegexOptions m_regexOptions = RegexOptions.Compiled | RegexOptions
                .IgnoreCase;
        
        /// <summary>
        /// The registered pattern handlers.
        /// </summary>
        private ArrayList m_handlers = new ArrayList();
        
        /// <summary>
        /// Name of file being processed.
        /// </summary>
        private string m_fname = "";
        
        /// <summary>
        /// Line number being processed.
        /// </summary>
        private int m_lineno    = 0;
        
        /// <summary>
        /// The current line being processed.
        /// </summary>
        private string m_line;
        
        /// <summary>
        /// The current fields being processed.
        /// </summary>
        private string[] m_fields;
        
        /// <summary>
        /// The current match being processed.
        /// </summary>
        private Match m_match;
        
        private Regex m_regex;
        
        /// <summary>
        /// Used when -f is empty; a non-empty -f replaces this whole set, with each character of
        /// its value becoming a separator.
        /// </summary>
        private char[] m_fieldSeparators = new char[] {' ', '\t'};
        
        /// <summary>
		/// flag if fields are trimmed; cleared by the -t command line option.
		/// </summary>
        private bool m_optTrimFields = true;
        
        /// <summary>
        /// App builds scripts by passing itself as the only constructor argument, so derived script
        /// classes need a constructor that takes a CmdLineApp.
        /// </summary>
        public Processor(CmdLineApp app)
        {
            StdOut = app.StdOut;
            StdErr = app.StdErr;

            m_optTrimFields = !app.IsOptionSet('t');
            string s = app.GetOption('f');
            if (s.Length > 0) {
                m_fieldSeparators = s.ToCharArray();
            }
        }
        
        internal void SetFilename(string fname)
        {
            m_fname = fname;
        }
        
        internal void ProcessLine(string line) 
        {
            // m_lineno is not reset by SetFilename or Begin, so across several files it keeps
            // counting from the previous file.
            ++m_lineno;
            m_line = line;
            
            ExtractFields();

            OnBeforeLine();
            
            bool noMatch = true;
            // Handlers are tested in registration order and matching does not stop at the first
            // hit, so one line can fire several handlers. While a callback runs, Regex and Match
            // refer to that handler.
            foreach (PatternHandler handler in m_handlers) {
                m_regex = handler.m_regex;
                m_match = m_regex.Match(line);
                if (m_match.Success) {
                    // Only one of the two callbacks is set, depending on which PatternHandler
                    // constructor was used.
                    if (handler.m_cbSimple != null) {
                        handler.m_cbSimple();
                    }
                    if (handler.m_cbNormal != null) {
                        handler.m_cbNormal(m_regex, m_match);
                    }
                    noMatch = false;
                }
            }

            if (noMatch)
                OnNoMatch();
            
            OnAfterLine();
        }
		
        internal void Begin()
        {
            OnBegin();
        }
        
        internal void End()
        {
            OnEnd();
        }
        
        internal void Completed()
        {
            OnCompleted();
        }
        
        protected string Filename
        {
            get {
                return m_fname;
            }
        }
        
        protected int LineNo
        {
            get {
                return (m_lineno);
            }
        }
        
        protected string Line
        {
            get {
                return (m_line);
            }
        }
        
        protected string[] Fields
        {
            get {
                return (m_fields);
            }
        }
        
        protected Regex Regex
        {
            get {
                return (m_regex);
            }
        }
        
        protected Match Match
        {
            get {
                return (m_match);
            }
        }
        
        protected void AddHandler(string regex, Callback callback)
        {
            // A regex given as a string is built with Compiled and IgnoreCase; the Regex overloads
            // keep whatever options the caller chose.
            AddHandler(new Regex(regex, m_regexOptions), callback);
        }
        
        protected void AddHandler(Regex regex, Callback callback) 
        {
            m_handlers.Add(new PatternHandler(regex, callback));
        }
        
        protected void AddHandler(string regex, PatternCallback callback)
        {
            AddHandler(new Regex(regex, m_regexOptions), callback);
        }

        protected void AddHandler(Regex regex, PatternCallback callback) 
        {
            m_handlers.Add(new PatternHandler(regex, callback));
        }

        protected virtual void OnBegin()
        {
        }
        
        protected virtual void OnEnd()
        {
        }
        
        protected virtual void OnCompleted()
        {
        }
        
        protected virtual void OnNoMatch()
        {
        }
        
        protected virtual void OnBeforeLine()
        {
        }
        
        protected virtual void OnAfterLine()
        {
        }
        
        /// <summary>
        /// Being private, it leaves Processor(CmdLineApp) as the only constructor a subclass can
        /// chain to.
        /// </summary>
        private Processor()
        {
        }
        
        /// <summary>
        /// With trimming, "  a  b\tc " becomes "a  b\tc" and splits into a, b and c, because the
        /// remainder is trimmed after each cut. Without trimming, "a  b" gives a, an empty field,
        /// and b. An empty line gives zero fields.
        /// </summary>
        private void ExtractFields()
        {
            StringCollection fields = new StringCollection();
            
            string s = m_line;
            if (m_optTrimFields) {
                s = s.Trim();
            }
            
            while (s.Length > 0) {
                int idx = s.IndexOfAny(m_fieldSeparators);
                if (idx < 0) {
                    fields.Add(s);
                    break;
                }
                
                string field = s.Substring(0, idx);
                if (m_optTrimFields) {
                    field = field.Trim();
                }
                fields.Add(field);

                // When the separator is the last character, the loop stops without adding a
                // trailing empty field, so "a," split on a comma gives only a.
                if (idx + 1 < s.Length) {
                	s = s.Substring(idx + 1);
                	if (m_optTrimFields) {
                		s = s.Trim();
                	}
                } else {
                    break;
                }
            }
            
            m_fields = new string[fields.Count];
            fields.CopyTo(m_fields,0);
        }
	}

    /// <summary>
    /// Holds a regex together with either a PatternCallback or a plain Callback. Its fields are
    /// read directly by Processor.ProcessLine.
    /// </summary>
    internal class PatternHandler
    {
        internal readonly PatternCallback m_cbNormal;
        internal readonly Callback m_cbSimple;
        internal readonly Regex m_regex;

        public PatternHandler(Regex regex, PatternCallback callback)
        {
            m_cbNormal = callback;
            m_regex = regex;
        }

        public PatternHandler(Regex regex, Callback callback)
        {
            m_cbSimple = callback;
            m_regex = regex;
        }
    }
}
