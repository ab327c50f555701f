/*
 * Wraps one DockPanel child in a div whose style combines three parts: the panel's placement for
 * this container, the child's alignment and the container's padding. It registers itself with the
 * panel on initialization and records the child when the child reports in through AddChild. It
 * re-renders when a change in the child's visibility affects that style.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Windows;
using System.Windows.Controls;

namespace WpfLayout.Blazor
{
    /// <summary>
    /// Wraps one child of a DockPanel and places it by its Dock: "None" (the default), "Left",
    /// "Top", "Right" or "Bottom".
    /// </summary>
    public class DockPanelContainer : ComponentBase, ILayoutContainer, IPanelContent, IFrameworkElementParent
    {
        [CascadingParameter]
        public DockPanel Parent { get; set; }

        [Parameter]
        public string Dock { get; set; } = "None";

        [Parameter]
        public Thickness Padding { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        private FrameworkElement Child = null;

        protected override void OnInitialized()
        {
            Parent?.AddContent(this);

            base.OnInitialized();
        }

        public string InnerStyle
            => RawInnerStyle.TrimEnd();

        public virtual string RawInnerStyle
        {
            get
            {
                // Outside a DockPanel the placement part is empty, and before a child has
                // registered there is no alignment part.
                string cell = Parent == null ? string.Empty : Parent.CellStyle(this);
                string alignment = Child == null ? string.Empty : FrameworkElement.SingleGridDisplayAlignment(Child);
                // Padding is left out while the child is collapsed, so a collapsed child leaves no
                // padded gap.
                string padding = (Child != null && Child.Visibility == Visibility.Collapsed) ? string.Empty : ControlTools.PaddingString(Padding);
                // The wrapper div itself takes no mouse events.
                string no_mouse = "pointer-events: none; ";
                return cell + alignment + padding + no_mouse;
            }
        }

        public bool IsHidden
        {
            get
            {
                if (Parent == null)
                    return false;

                return Parent.IsHidden;
            }
        }

        public System.Windows.Controls.Panel ParentPanel
         => Parent;

        /// <summary>
        /// Keeps the child for building the style, then passes it on to the panel.
        /// </summary>
        public void AddChild(FrameworkElement child)
        {
            Child = child;
            Parent?.AddChild(child);
        }

        public void NotifyChildVisibilityChanged(FrameworkElement child, bool force)
        {
            // A re-render happens only when the style depends on the change. That means a
            // non-stretch alignment, padding that collapsing drops or restores, or a forced call.
            // A stretched child with default padding and force false causes none.
            bool fix_size = (child.HorizontalAlignment != WpfLayout.Blazor.HorizontalAlignment.Stretch) || (child.VerticalAlignment != WpfLayout.Blazor.VerticalAlignment.Stretch);
            bool fix_padding = (child.Visibility == Visibility.Collapsed) ? !Padding.IsDefault : false;
            if (fix_size || fix_padding || force)
                InvokeAsync(StateHasChanged);
        }

        public void NotifyChildLoaded(FrameworkElement child)
            => Parent?.NotifyChildLoaded();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<DockPanelContainer>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenElement(3, "div");
                childBuilder.AddAttribute(4, "style", InnerStyle);
                childBuilder.AddContent(5, ChildContent);
                childBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
