// CS-Script stand-in: CSScript.Evaluator.LoadCode compiles C# with the CodeDom compiler (Mono's mcs) and gives an instance of the code's first class.
using System;
using System.CodeDom.Compiler;
using System.Linq;
using Microsoft.CSharp;

namespace CSScriptLibrary
{
    public static class CSScript
    {
        public static Evaluator Evaluator { get; } = new Evaluator();
    }

    public class Evaluator
    {
        /// <summary>Compiles the code, referencing the assemblies loaded in the app, and returns an instance of its first class</summary>
        public dynamic LoadCode(string code)
        {
            var parameters = new CompilerParameters { GenerateInMemory = true, GenerateExecutable = false };
            foreach (var location in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .GroupBy(a => a.GetName().Name).Select(g => g.First().Location))
                parameters.ReferencedAssemblies.Add(location);
            using (var provider = new CSharpCodeProvider())
            {
                var results = provider.CompileAssemblyFromSource(parameters, code);
                if (results.Errors.HasErrors)
                    throw new InvalidOperationException("Script compilation failed: " + string.Join("; ", results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString())));
                var type = results.CompiledAssembly.GetTypes().First(t => t.IsClass);
                return Activator.CreateInstance(type);
            }
        }
    }
}
