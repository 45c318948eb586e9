/*
 * Runs ViewModelRegistrationGenerator over an in-memory compilation and checks the text of the
 * generated ViewModelRegistrations.g.cs. It expects one DI registration with the right lifetime
 * for each attributed view model, and one view model to view pair in the map. Unattributed classes
 * must be left out. Partial classes spread over several syntax trees must not produce duplicates.
 */
using CylaRix.Generators;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CylaRix.Tests;

public class GeneratorTests
{
    [Fact]
    public void Emits_registrations_by_lifetime_and_the_view_map()
    {
        // OtherViewModel has no attribute, so neither it nor OtherView should appear in the
        // output.
        const string source = """
            namespace Demo;
            [CylaRix.RegisterViewModel(CylaRix.ServiceLifetime.Singleton)] public class MainViewModel { }
            [CylaRix.RegisterViewModel(CylaRix.ServiceLifetime.Transient)] public class DialogViewModel { }
            public class OtherViewModel { }
            public class MainView { }
            public class DialogView { }
            public class OtherView { }
            """;
        // The runtime's trusted assemblies plus the two DI assemblies let the generated
        // AddSingleton and AddTransient calls compile without errors.
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!)
            .Split(Path.PathSeparator)
            .Append(typeof(ServiceCollection).Assembly.Location)
            .Append(typeof(ServiceCollectionServiceExtensions).Assembly.Location)
            .Select(path => MetadataReference.CreateFromFile(path));
        // A view visited before its view model, and classes declared in two parts.
        const string earlier = """
            namespace Demo;
            public partial class LateView { }
            public partial class LateView { }
            """;
        const string later = """
            namespace Demo;
            [CylaRix.RegisterViewModel(CylaRix.ServiceLifetime.Singleton)] public partial class LateViewModel { }
            public partial class LateViewModel { }
            """;
        // The trees are passed in the order earlier, source, later, so LateView is seen before
        // LateViewModel.
        var compilation = CSharpCompilation.Create("Demo",
            [CSharpSyntaxTree.ParseText(earlier), CSharpSyntaxTree.ParseText(source), CSharpSyntaxTree.ParseText(later)], references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

        // The output compilation contains the generated trees, which is why its diagnostics are
        // checked at the end.
        CSharpGeneratorDriver.Create(new ViewModelRegistrationGenerator())
            .RunGeneratorsAndUpdateCompilation(compilation, out var output, out _);

        var generated = output.SyntaxTrees.Single(t => t.FilePath.EndsWith("ViewModelRegistrations.g.cs")).ToString();
        Assert.Contains("services.AddSingleton<Demo.MainViewModel>();", generated);
        Assert.Contains("services.AddTransient<Demo.DialogViewModel>();", generated);
        Assert.DoesNotContain("OtherView", generated);
        Assert.Contains("{ typeof(Demo.MainViewModel), typeof(Demo.MainView) }", generated);
        Assert.Contains("{ typeof(Demo.DialogViewModel), typeof(Demo.DialogView) }", generated);
        // Splitting on the text gives 2 parts only when it occurs exactly once. A duplicate entry
        // would give 3.
        Assert.Equal(2, generated.Split("{ typeof(Demo.LateViewModel), typeof(Demo.LateView) }").Length);
        Assert.Equal(2, generated.Split("services.AddSingleton<Demo.LateViewModel>();").Length);
        // Any error here means the generated code does not compile against these references.
        Assert.Empty(output.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error));
    }
}
