namespace LR.Tools.CodeDomain
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.Emit;

    /// <summary>
    /// Compiles C# script files in memory and creates instances of their classes.
    /// </summary>
    public class CodeDomain
    {
        /// <summary>
        /// The references every script is compiled against: the running framework's assemblies
        /// and those added by AddReferenceAssembly.
        /// </summary>
        private readonly ArrayList m_references = new ArrayList();

        public CodeDomain()
        {
            foreach (string fname in Directory.GetFiles(RuntimeEnvironment.GetRuntimeDirectory(), "*.dll")) {
                m_references.Add(MetadataReference.CreateFromFile(fname));
            }
        }

        /// <summary>
        /// Adds the assembly that holds the type of obj as a reference for every script compiled
        /// later.
        /// </summary>
        public void AddReferenceAssembly(object obj)
        {
            m_references.Add(MetadataReference.CreateFromFile(obj.GetType().Assembly.Location));
        }

        /// <summary>
        /// Compiles the script fname, loads it and creates the class className (namespace
        /// included) with args for its constructor. Compile errors throw a
        /// CodeCompilerException; a missing file or class throws the ordinary exception.
        /// </summary>
        public object GetInstance(string fname, string className, object[] args)
        {
            SyntaxTree tree = CSharpSyntaxTree.ParseText(File.ReadAllText(fname), path: fname);
            CSharpCompilation compilation = CSharpCompilation.Create(
                    Path.GetFileNameWithoutExtension(fname),
                    new SyntaxTree[] {tree},
                    (MetadataReference[])m_references.ToArray(typeof(MetadataReference)),
                    new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            MemoryStream image = new MemoryStream();
            EmitResult result = compilation.Emit(image);
            if (!result.Success) {
                ArrayList errors = new ArrayList();
                foreach (Diagnostic diagnostic in result.Diagnostics) {
                    if (diagnostic.Severity == DiagnosticSeverity.Error) {
                        errors.Add(diagnostic.ToString());
                    }
                }
                throw new CodeCompilerException(fname, (string[])errors.ToArray(typeof(string)));
            }

            Type type = Assembly.Load(image.ToArray()).GetType(className, true);
            return (Activator.CreateInstance(type, args));
        }
    }
}
