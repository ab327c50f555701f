/*
 * Wraps its child content in a cascading value that carries this CommandBindings instance, so any
 * descendant component can receive it as a cascading parameter. The Parent container arrives the
 * same way from an enclosing ancestor.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.RenderTree;

namespace WpfLayout.Blazor
{
    public class CommandBindings : ComponentBase
    {
        [CascadingParameter]
        public ICommandBindingContainer Parent { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<CommandBindings>>(0);
            builder.AddAttribute(1, "Value", this);
            // The sequence numbers 0 to 5 are fixed per call site so the renderer's diff can match
            // frames between renders; changing them forces needless re-creation.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddMarkupContent(3, "\r\n\r\n");
                childBuilder.AddContent(4, ChildContent);
                childBuilder.AddMarkupContent(5, "\r\n\r\n");
            }));
            builder.CloseComponent();
        }
    }
}
