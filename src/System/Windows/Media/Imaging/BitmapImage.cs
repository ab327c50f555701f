using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace System.Windows.Media.Imaging;

/// <summary>
/// An image resource declared inside Resources: registers itself under Key and renders nothing.
/// UriSource is the address written into img src and CSS url().
/// </summary>
public class BitmapImage : ComponentBase, WpfLayout.Blazor.IResource
{
    [CascadingParameter] public WpfLayout.Blazor.Resources? Parent { get; set; }
    [Parameter] public string Key { get; set; } = string.Empty;
    [Parameter] public string UriSource { get; set; } = string.Empty;

    protected override void OnInitialized()
    {
        WpfLayout.Blazor.ResourceTree.AddResource(Parent, Key, this);

        base.OnInitialized();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
    }
}
