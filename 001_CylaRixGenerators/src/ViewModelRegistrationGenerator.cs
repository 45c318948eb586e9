/*
 * Generates, at compile time, a RegisterViewModelAttribute and a static MvvmRegistry class that
 * registers view models with dependency injection and maps each view model to its view. Initialize
 * adds the attribute source and installs a SyntaxReceiver. While the compilation's syntax is
 * visited, the receiver collects attributed classes whose names end in ViewModel and classes whose
 * names end in View. Execute then reads both lists and writes the registry. The receiver's lists
 * are shared state that is filled during visiting and read only in Execute.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CylaRix.Generators
{
    [Generator]
    public class ViewModelRegistrationGenerator : ISourceGenerator
    {
        public void Initialize(GeneratorInitializationContext context)
        {
            // Post-initialization source is added before any syntax is visited, so user code can
            // apply the attribute and the receiver can see it.
            context.RegisterForPostInitialization(i =>
                i.AddSource("RegisterViewModelAttribute", GenerateAttributeCode()));
            
            context.RegisterForSyntaxNotifications(() => new SyntaxReceiver());
        }

        public void Execute(GeneratorExecutionContext context)
        {
            // With any other receiver, or none, no registry file is produced.
            if (context.SyntaxContextReceiver is not SyntaxReceiver receiver)
                return;

            var fileContent = GenerateRegistrationCode(receiver.ViewModels, receiver.ViewModelViewPairs);
            context.AddSource("ViewModelRegistrations.g.cs", 
                Microsoft.CodeAnalysis.Text.SourceText.From(fileContent, Encoding.UTF8));
        }

        private string GenerateAttributeCode()
        {
            // The doubled braces are needed because this is an interpolated string. The emitted
            // enum declares Singleton and then Transient, giving them the values 0 and 1, which
            // the cast in the receiver relies on.
            return $@"
using System;

namespace CylaRix
{{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class RegisterViewModelAttribute : Attribute
    {{
        public ServiceLifetime Lifetime {{ get; }}

        public RegisterViewModelAttribute(ServiceLifetime lifetime = ServiceLifetime.Singleton)
        {{
            Lifetime = lifetime;
        }}
    }}
       
    public enum ServiceLifetime {{ Singleton, Transient }}
}}";
        }

       private string GenerateRegistrationCode(List<(ISymbol, ServiceLifetime)> viewModels, List<(ISymbol,ISymbol)> viewModelViewPairs)
{
    var source = new StringBuilder();
    source.AppendLine("using Microsoft.Extensions.DependencyInjection;");
    source.AppendLine("using CylaRix;");
    source.AppendLine();
    source.AppendLine("namespace CylaRix");
    source.AppendLine("{");
    source.AppendLine("    public static class MvvmRegistry");
    source.AppendLine("    {");
    source.AppendLine("		public static System.Collections.Generic.Dictionary<System.Type, System.Type> ViewModelToViewTypeMap = new()\n		{");
    foreach (var (viewModel, view) in viewModelViewPairs)
    {
	    // ToDisplayString writes each type name with its containing namespace, for example
	    // App.MainViewModel.
	    source.AppendLine($"			{{ typeof({viewModel.ToDisplayString()}), typeof({view.ToDisplayString()}) }},");
    }
	source.AppendLine("		};");
	source.AppendLine("        public static void RegisterViewModels(this ServiceCollection services)");
    source.AppendLine("        {");
    foreach (var (symbol, lifetime) in viewModels)
    {
        // Only Singleton maps to AddSingleton, and every other lifetime falls through to
        // AddTransient.
        var method = lifetime == ServiceLifetime.Singleton ? "AddSingleton" : "AddTransient";
        source.AppendLine($"            services.{method}<{symbol.ToDisplayString()}>();");
    }
    source.AppendLine("        }");
    source.AppendLine("    }");
    source.AppendLine("}");
    return source.ToString();
}

        private class SyntaxReceiver : ISyntaxContextReceiver
        {
            /// <summary>
            /// Kept in visit order, which sets both the order of the generated registrations and
            /// which view model a view pairs with.
            /// </summary>
            public List<(ISymbol, ServiceLifetime)> ViewModels { get; } = new();
            public List<ISymbol> ViewTypes { get; } = new();

            // A view is paired once every class has been visited, so the order in which classes are
            // visited does not matter. The first registered view model whose name starts with the
            // view's name wins; for example, MainView matches MainViewModel.
            public List<(ISymbol, ISymbol)> ViewModelViewPairs => ViewTypes
                .Select(view => (ViewModels.FirstOrDefault(x => x.Item1.Name.StartsWith(view.Name)).Item1, view))
                .Where(pair => pair.Item1 != null).ToList();

			public void OnVisitSyntaxNode(GeneratorSyntaxContext context)
            {
                // Only class declarations are inspected, so records and structs are neither
                // registered nor paired.
                if (context.Node is ClassDeclarationSyntax cds)
                {
                    var semanticModel = context.SemanticModel;
                    var typeSymbol = semanticModel.GetDeclaredSymbol(cds);
                    string typeSymbolName = typeSymbol?.Name;
                    if (typeSymbol == null)
                        return;

                    if (typeSymbolName?.EndsWith("ViewModel") == true)
                    {
                        // The attribute is matched by a substring of its class name, so any
                        // attribute whose name contains RegisterViewModel qualifies.
                        var attr = typeSymbol.GetAttributes().FirstOrDefault(attr =>
                            attr.AttributeClass?.Name.Contains("RegisterViewModel") == true);
                        // Only classes that carry the attribute with at least one constructor
                        // argument are collected. Classes whose name ends in ViewModel but lack
                        // the attribute are never registered.
                        // A partial class is visited once per declaration and is collected once.
                        if (attr != null && attr.ConstructorArguments.Length > 0
                            && !ViewModels.Any(x => SymbolEqualityComparer.Default.Equals(x.Item1, typeSymbol)))
                        {
                            // The argument's value arrives as a boxed integer and is unboxed
                            // straight into this generator's enum. For example, Transient arrives
                            // as 1 and becomes ServiceLifetime.Transient.
                            var lifetime = (ServiceLifetime)(attr.ConstructorArguments[0].Value ?? ServiceLifetime.Singleton);
                            ViewModels.Add((typeSymbol, lifetime));
                        }
                    }
                    else if (typeSymbolName?.EndsWith("View") == true
                        && !ViewTypes.Contains(typeSymbol, SymbolEqualityComparer.Default))
                    {
                        // The Contains check keeps a partial view that is split across several
                        // declarations from being listed twice.
                        ViewTypes.Add(typeSymbol);
                    }
                }
            }
        }
    }

    /// <summary>
    /// These values must stay equal to the emitted enum's order, because attribute arguments are
    /// converted by number and not by name.
    /// </summary>
    public enum ServiceLifetime
    {
        Singleton = 0,
        Transient = 1,
    }
}
