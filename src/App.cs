namespace Shell.NET.TextTransform
{
    using System;
	using System.IO;
    using System.Collections;
	using LR.Tools;
	using LR.Tools.CodeDomain;
	using LR.IO;
    using LR.App;
	
	public class App : CmdLineApp
	{
        [STAThread]
        static void Main(string[] args)
        {
			CmdLineApp app = new App();
			Environment.Exit( app.Enter(args) );
        }

        private ArrayList m_processors = new ArrayList();
        
        protected App() 
        {
			AddCmdLineOption("class" , 'c', true, false, "Main", "-c class", 
				"name of the class.");
					
			AddCmdLineOption("field" , 'f', true, false, "", "-f string",
				"field separator characters.");
					
			AddCmdLineOption("no-trim"  , 't', false, false, "", "-t", 
				"do not trim fields.");
					
			AddCmdLineOptionStar("program", 's', "-s script", 
				"name of the script to execute.");

		}
		
		/// <summary>
		/// This method overrides the base version. It returns a group of lines
		/// that specify how to use this application.
		/// </summary>
		/// <returns>
		/// String array with usage description lines.
		/// </returns>
		protected override string[] UsageLines 
		{
			get { 
				return new string[]{
					"usage: TextTransform [options] filepattern*"
					};
			}
		}

        /// <summary>
        /// This method overrides the base version. It returns a group of lines that 
        /// will be shown after the lines with the normal command line options.
        /// </summary>
        /// <returns>
        /// String array with description lines, if any.
        /// </returns>
        protected override string[] UsageLinesAfter
        {
            get
            {
                return new string[] { 
                    "Notes:", 
                    "------",
                    " * The -s program=filename option can be given as many time as required.",
                    };
            }
        }
		
		/// <summary>
		/// This method overrides the base version. It will be called as the last
		/// step in initialization.
		/// </summary>
		/// <returns>
		/// true if all is ok, false if there is a configuration error.
		/// </returns>
        protected override bool AdjustCmdLineOptions()
        {
            if (!base.AdjustCmdLineOptions())
            {
                return (false);
            }
            
			return (true);
		}
		
		protected override int Main()
		{
            if (!CompileScript()) {
                return (1);
            }
            
            // Completed hooks run once, after every matched file has been transformed; input read
            // from standard input never reaches them.
            if (m_opttail != null && m_opttail.Length > 0) {
                DirectoryScanner scanner = new DirectoryScanner(m_opttail);
                foreach (string fname in scanner.FileNames) {
                    Transform(fname);
                }
                
                foreach (Processor p in m_processors) {
                    p.Completed();
                }
            } else {
                Transform(StdIn, "-");
            }
            
            return (0);
		}
		
        private void Transform(string fname)
        {
            Transform(null, fname);
        }
        
        /// <summary>
        /// Every processor gets the filename before any Begin runs, and the whole line loop runs
        /// between Begin and End, so each processor sees lines in input order and in the order the
        /// scripts were given.
        /// </summary>
        private void Transform(TextReader reader, string fname)
        {
            foreach (Processor p in m_processors) {
                p.SetFilename(fname);
            }

            foreach (Processor p in m_processors) {
                p.Begin();
            }
                
            // A null reader means the named file is opened here; standard input arrives already
            // open under the name "-".
            if (reader == null) {
                reader = FileLib.OpenTextFileForRead(fname);
            }
            
            string line;
            while ((line= reader.ReadLine()) != null) {
                foreach (Processor p in m_processors) {
                    p.ProcessLine(line);
                }
            }
            
            // Standard input belongs to the application and is left open.
            if (reader != StdIn) {
                reader.Close();
            }
            
            foreach (Processor p in m_processors) {
                p.End();
            }
        }
        
        private bool CompileScript()
        {
            CodeDomain domain = new CodeDomain();
            domain.AddReferenceAssembly(this);
            
            String className = GetOption('c');
            
            string[] fnames = GetOptionStar('s');
            // Without any -s option, one script named TextTransform.cs is loaded.
            if (fnames == null || fnames.Length < 1) {
                fnames = new string[]{"TextTransform.cs"};
            }
            
            // Each script is compiled and the class named by -c is created with this app as its
            // constructor argument. The first failure is reported to standard error and stops the
            // loop, so Main returns 1 before any input is read.
            foreach (string fname in fnames) {
                try {
                    m_processors.Add(
                            (Processor)domain.GetInstance(fname, className, new object[]{this}));
                }
                catch (CodeCompilerException e) {
                    e.Write(StdErr);
                    return (false);
                }
                catch (Exception e) {
                    StdErr.WriteLine("Exception occured: {0}", e);
                    return (false);
                }
            }
            
            return (true);
        }
	}
}
