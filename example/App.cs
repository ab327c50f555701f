using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using WpfLayout.Blazor;

namespace Example;

/// <summary>
/// The root component, and the app-level resources and event handlers the library falls back to.
/// </summary>
public class App : ComponentBase, IResourceContainer, IEventContainer
{
    public static App Current { get; private set; } = null!;

    public App() => Current = this;

    public Dictionary<object, IResource> ResourceList { get; } = new();
    public void AddResource(object key, IResource resource) => ResourceList[key] = resource;
    public IResource FindResource(string resourceName) => ResourceTree.FindAppResource(resourceName)!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MainPage>(0);
        builder.CloseComponent();
    }
}
