using Microsoft.AspNetCore.Components.WebAssembly.Services;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WpfLayout.Tests;

/// <summary>
/// A bUnit context with what the library injects: script calls answered loosely unless a test
/// sets them up, and the lazy assembly loader.
/// </summary>
public abstract class LayoutTest : BunitContext
{
    protected LayoutTest()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddSingleton(new LazyAssemblyLoader(JSInterop.JSRuntime));
    }
}
