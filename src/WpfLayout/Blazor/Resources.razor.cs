/*
 * Cascades this Resources instance to its child content, so each descendant can reach it as a
 * cascading parameter. The resource container itself arrives as Parent from an enclosing ancestor.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.RenderTree;
using System.Windows;

namespace WpfLayout.Blazor
{
    public class Resources : ComponentBase
    {
        [CascadingParameter]
        public IResourceContainer Parent { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<Resources>>(0);
            builder.AddAttribute(1, "Value", this);
            // The child content is wrapped between two "\n\n" markup blocks. Sequence numbers 3 to
            // 5 must stay constant so diffs line up.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddMarkupContent(3, "\n\n");
                childBuilder.AddContent(4, ChildContent);
                childBuilder.AddMarkupContent(5, "\n\n");
            }));
            builder.CloseComponent();
        }
    }
}
