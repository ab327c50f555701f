using Microsoft.AspNetCore.Components.WebAssembly.Services;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using WpfLayout.Blazor;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WpfLayout.Tests;

/// <summary>
/// A bUnit context with what the library injects: script calls answered loosely unless a test
/// sets them up, the lazy assembly loader, and the app's assembly table.
/// </summary>
public abstract class LayoutTest : BunitContext
{
    static LayoutTest()
    {
        // Generous, so a loaded machine does not fail a test that only waits longer.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        AssemblyManager.InitAssemblyTable(new() { typeof(LayoutTest).Assembly, typeof(FrameworkElement).Assembly });
    }

    protected LayoutTest()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        JSInterop.Setup<string>("getUserAgent").SetResult("TestAgent");
        var loader = new LazyAssemblyLoader(JSInterop.JSRuntime);
        Services.AddSingleton(loader);
        AssemblyManager.Init(loader);
    }

    /// <summary>
    /// Renders the content inside a test layout holding the view model, and waits until it has
    /// loaded, so its bindings and handlers are in place.
    /// </summary>
    protected IRenderedComponent<TestLayout> Host(object viewModel, Microsoft.AspNetCore.Components.RenderFragment content)
    {
        var cut = Render<TestLayout>(parameters => parameters.Add(layout => layout.ViewModel, viewModel).AddChildContent(content));
        cut.WaitForState(() => cut.Instance.LoadedCount > 0);
        Settle();
        return cut;
    }

    /// <summary>
    /// Renders at once what the dispatcher holds back for 50 ms, so the markup a test acts on
    /// stays current.
    /// </summary>
    protected static void Settle() => TaskDispatcher.Refresh().GetAwaiter().GetResult();
}
