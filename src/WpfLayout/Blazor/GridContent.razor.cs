/*
 * Wraps one Grid child in a div placed by CSS grid lines. Like the dock wrapper, it builds
 * alignment, padding and pointer-events parts, records its child, and re-renders when a visibility
 * change affects its style. After its first render it asks the grid for a z-index and re-renders
 * only if one is given.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Windows;
using System.Windows.Controls;

namespace WpfLayout.Blazor
{
    /// <summary>
    /// Wraps one child of a Grid and places it in its cell. Children sharing a cell overlap, each
    /// with the z-index the grid hands out.
    /// </summary>
    public class GridContent : ComponentBase, ILayoutContainer, IPanelContent, IFrameworkElementParent
    {
        [CascadingParameter]
        public Grid Parent { get; set; }

        [Parameter]
        public int Row { get; set; }

        [Parameter]
        public int Column { get; set; }

        [Parameter]
        public int RowSpan { get; set; } = 1;

        [Parameter]
        public int ColumnSpan { get; set; } = 1;

        [Parameter]
        public Thickness Padding { get; set; }

        [Parameter]
        public CssAlignment HorizontalAlignment { get; set; } = CssAlignment.Stretch;

        [Parameter]
        public CssAlignment VerticalAlignment { get; set; } = CssAlignment.Stretch;

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        private FrameworkElement Child = null;

        /// <summary>
        /// "auto" until the first render is over: by then every cell of the grid has registered,
        /// so the grid knows whether cells overlap.
        /// </summary>
        private string ZIndex = "auto";

        public string InnerStyle
            => RawInnerStyle.TrimEnd();

        public virtual string RawInnerStyle
        {
            get
            {
                // Row and Column are zero-based, while CSS grid lines start at 1. Row 0 with
                // RowSpan 2 gives "grid-row: 1 / span 2", and Column 3 with ColumnSpan 1 gives
                // "grid-column: 4 / span 1".
                string cell = $"grid-row: {Row + 1} / span {RowSpan}; grid-column: {Column + 1} / span {ColumnSpan}; z-index: {ZIndex}; ";
                string alignment = Child == null ? string.Empty : FrameworkElement.SingleGridDisplayAlignment(Child);
                // Padding is dropped while the child is collapsed, so the collapsed cell takes no
                // padded space.
                string padding = (Child != null && Child.Visibility == Visibility.Collapsed) ? string.Empty : ControlTools.PaddingString(Padding);
                string no_mouse = "pointer-events: none; ";
                return cell + alignment + padding + no_mouse;
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Runs only after the first render. Outside a Grid, ZIndex stays "auto".
            if (firstRender && Parent != null)
            {
                ZIndex = Parent.NextZIndex();
                // A second render is requested only when the grid returns a value other than
                // "auto", since otherwise the style is unchanged.
                if (ZIndex != "auto")
                    StateHasChanged();
            }

            base.OnAfterRender(firstRender);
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

        public void AddChild(FrameworkElement child)
        {
            Child = child;
            // The grid learns which wrapper holds the child before the child itself is added to
            // it.
            Parent?.AssociateChild(this, child);
            Parent?.AddChild(child);
        }

        public void NotifyChildVisibilityChanged(FrameworkElement child, bool force)
        {
            // Re-renders only when visibility affects the style: a non-stretch alignment, a
            // collapse toggling non-default padding, or a forced call.
            bool fix_size = (child.HorizontalAlignment != WpfLayout.Blazor.HorizontalAlignment.Stretch) || (child.VerticalAlignment != WpfLayout.Blazor.VerticalAlignment.Stretch);
            bool fix_padding = (child.Visibility == Visibility.Collapsed) ? !Padding.IsDefault : false;
            if (fix_size || fix_padding || force)
                InvokeAsync(StateHasChanged);
        }

        public void NotifyChildLoaded(FrameworkElement child)
            => Parent?.NotifyChildLoaded();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cascades this wrapper to the wrapped content. The grid-content class is set
            // alongside the inline style.
            builder.OpenComponent<CascadingValue<GridContent>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenElement(3, "div");
                childBuilder.AddAttribute(4, "class", "grid-content");
                childBuilder.AddAttribute(5, "style", InnerStyle);
                childBuilder.AddContent(6, ChildContent);
                childBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
