// STAND-IN for the RazorEngine package (not served by NuGet). ELVODEX uses it as the base of its print templates
// (TemplateProcessorExtension<t> : TemplateBase<t> with [RequireNamespaces]). This keeps those members and the engine
// call that runs such a template (Razor.Parse): the template is parsed by Microsoft.AspNet.Razor 3.2.6 (System.Web.Razor)
// into a class deriving from the template base, compiled with the C# CodeDom compiler (mcs under Mono) and run.
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Razor;
using Microsoft.CSharp;
using RazorEngine.Configuration;
using RazorEngine.Templating;

namespace RazorEngine.Templating
{
    /// <summary>Namespaces a template base needs imported into every template compiled on it.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireNamespacesAttribute : Attribute
    {
        public RequireNamespacesAttribute(params string[] namespaces)
        {
            Namespaces = namespaces;
        }

        public IEnumerable<string> Namespaces { get; private set; }
    }

    public interface ITemplate
    {
        void SetModel(object model);
        string Run();
    }

    /// <summary>Base of a compiled template: the generated Execute() writes through Write/WriteLiteral.</summary>
    public abstract class TemplateBase<T> : ITemplate
    {
        private StringBuilder _output;

        public T Model { get; set; }

        public abstract void Execute();

        /// <summary>Writes a value HTML-encoded (IHtmlString as is).</summary>
        public virtual void Write(object value)
        {
            if (value == null)
                return;
            var html = value as IHtmlString;
            _output.Append(html != null ? html.ToHtmlString() : HttpUtility.HtmlEncode(value.ToString()));
        }

        public virtual void WriteLiteral(string literal)
        {
            _output.Append(literal);
        }

        void ITemplate.SetModel(object model)
        {
            Model = (T)model;
        }

        public string Run()
        {
            _output = new StringBuilder();
            Execute();
            return _output.ToString();
        }
    }
}

namespace RazorEngine.Configuration
{
    public class TemplateServiceConfiguration
    {
        public TemplateServiceConfiguration()
        {
            BaseTemplateType = typeof(TemplateBase<>);
            Namespaces = new HashSet<string> { "System", "System.Collections.Generic", "System.Linq" };
        }

        /// <summary>An open generic type deriving from TemplateBase&lt;T&gt;, closed over the model type.</summary>
        public Type BaseTemplateType { get; set; }

        public ISet<string> Namespaces { get; private set; }
    }
}

namespace RazorEngine
{
    public static class Razor
    {
        private static readonly ConcurrentDictionary<string, Type> Compiled = new ConcurrentDictionary<string, Type>();

        public static TemplateServiceConfiguration Configuration { get; set; } = new TemplateServiceConfiguration();

        /// <summary>Compiles the template (once per template text and model type) and runs it on the model.</summary>
        public static string Parse<T>(string template, T model)
        {
            Type baseType = Configuration.BaseTemplateType.MakeGenericType(typeof(T));
            Type type = Compiled.GetOrAdd(baseType.AssemblyQualifiedName + "\n" + template, k => Compile(template, baseType));
            var instance = (ITemplate)Activator.CreateInstance(type);
            instance.SetModel(model);
            return instance.Run();
        }

        private static Type Compile(string template, Type baseType)
        {
            var provider = new CSharpCodeProvider();
            var host = new RazorEngineHost(new CSharpRazorCodeLanguage())
            {
                DefaultBaseClass = provider.GetTypeOutput(new System.CodeDom.CodeTypeReference(baseType)),
                DefaultNamespace = "RazorEngine.Dynamic",
                DefaultClassName = "Template_" + Guid.NewGuid().ToString("N"),
            };
            var namespaces = Configuration.Namespaces.Concat(baseType.GetCustomAttributes(typeof(RequireNamespacesAttribute), true)
                .Cast<RequireNamespacesAttribute>().SelectMany(a => a.Namespaces));
            foreach (string ns in namespaces.Distinct())
                host.NamespaceImports.Add(ns);

            GeneratorResults parsed;
            using (var reader = new StringReader(template))
                parsed = new RazorTemplateEngine(host).GenerateCode(reader);
            if (!parsed.Success)
                throw new InvalidOperationException("Template parse error: " + string.Join("; ", parsed.ParserErrors.Select(e => e.Message + " at " + e.Location)));

            var parameters = new CompilerParameters { GenerateInMemory = true };
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location)))
                parameters.ReferencedAssemblies.Add(assembly.Location);
            CompilerResults results = provider.CompileAssemblyFromDom(parameters, parsed.GeneratedCode);
            if (results.Errors.HasErrors)
                throw new InvalidOperationException("Template compile error: " + string.Join("; ", results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ErrorText)));
            return results.CompiledAssembly.GetType(host.DefaultNamespace + "." + host.DefaultClassName);
        }
    }
}
