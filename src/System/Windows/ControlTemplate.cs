/*
 * Registers this component as a resource under its Key when it initializes, and renders nothing;
 * Layout, TargetType and the injected loader are only stored as properties.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Services;

namespace System.Windows;

public class ControlTemplate : ComponentBase, WpfLayout.Blazor.IResource
{
    [CascadingParameter] public WpfLayout.Blazor.Resources? Parent { get; set; }
    [Parameter] public Type? Layout { get; set; }
    [Inject] private LazyAssemblyLoader AssemblyLoader { get; set; } = null!;
    [Parameter] public string Key { get; set; } = string.Empty;
    [Parameter] public string TargetType { get; set; } = string.Empty;

    protected override void OnInitialized()
    {
        // When Key is empty, nothing is added to the resource tree.
        if (Key.Length > 0)
        {
            WpfLayout.Blazor.ResourceTree.AddResource(Parent, Key, this);
        }

        base.OnInitialized();
    }

    /// <summary>
    /// The empty body means no markup is emitted, so the template has no visible output of its own.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
    }
}
