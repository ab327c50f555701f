/*
 * Abstract base component that renders nothing and requires subclasses to supply a cascaded parent
 * element.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace System.Windows
{
    public abstract class DependencyObject :
        ComponentBase
    {
        [CascadingParameter] public abstract WpfLayout.Blazor.IFrameworkElementParent Parent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }
    }
}
