/*
 * Wraps one child element inside a WrapPanel. On initialization it reserves a slot with the
 * cascading WrapPanel, cascades itself to its child content and renders a div styled with the
 * child's alignment, the padding and pointer-events: none. When the child reports a visibility
 * change, the component re-renders only if the style could change or a render is forced. Load
 * notifications are forwarded to the panel without the child. HitTestString starts empty and can
 * be set only within this class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.RenderTree;
using System;
using System.Windows;
using System.Windows.Controls;
using WpfLayout.Blazor;

namespace WpfLayout.Blazor
{
    public class WrapPanelContent : ComponentBase, ILayoutContainer, IPanelContent, IFrameworkElementParent
    {
        [CascadingParameter]
        public WrapPanel Parent { get; set; }

        [Parameter]
        public Thickness Padding { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Trimming keeps the style attribute from ending with the space left by the pointer-events
        /// fragment.
        /// </summary>
        public string InnerStyle
            => RawInnerStyle.TrimEnd();

        public string HitTestString { get; private set; } = string.Empty;

        [Parameter]
        public CssAlignment HorizontalAlignment { get; set; } = CssAlignment.Stretch;

        [Parameter]
        public CssAlignment VerticalAlignment { get; set; } = CssAlignment.Stretch;

        /// <summary>
        /// Holds the latest child. While it is null, no alignment fragment is produced.
        /// </summary>
        private FrameworkElement Child = null;

        protected override void OnInitialized()
        {
            // The slot is counted by the panel before the child arrives through AddChild.
            Parent?.AddElement();

            base.OnInitialized();
        }
    
        public virtual string RawInnerStyle
        {
            get
            {
                // The alignment is derived from the current Child on every read.
                string alignment = Child == null ? string.Empty : FrameworkElement.SingleGridDisplayAlignment(Child);
                // Padding is omitted for a collapsed child so it occupies no space. Before any
                // child is added, the padding still applies.
                string padding = (Child != null && Child.Visibility == Visibility.Collapsed) ? string.Empty : ControlTools.PaddingString(Padding);
                // The wrapper div itself takes no pointer events.
                string no_mouse = "pointer-events: none; ";
                return alignment + padding + no_mouse;
            }
        }
    
        public bool IsHidden
        {
            get
            {
                // With no parent panel the content is treated as not hidden.
                if (Parent == null)
                    return false;

                return Parent.IsHidden;
            }
        }

        public System.Windows.Controls.Panel ParentPanel
         => Parent;

        public void AddChild(FrameworkElement child)
        {
            // A later call replaces the stored child here, while the panel still receives each
            // one.
            Child = child;
            Parent?.AddChild(child);
        }

        public void NotifyChildVisibilityChanged(FrameworkElement child, bool force)
        {
            // A child that is not stretched on either axis triggers a render. For example,
            // VerticalAlignment Top sets fix_size to true.
            bool fix_size = (child.HorizontalAlignment != WpfLayout.Blazor.HorizontalAlignment.Stretch) || (child.VerticalAlignment != WpfLayout.Blazor.VerticalAlignment.Stretch);
            // Collapsing matters only when Padding is non-default, because only then does the
            // rendered padding fragment change.
            bool fix_padding = (child.Visibility == Visibility.Collapsed) ? !Padding.IsDefault : false;
            // Rendering is scheduled through InvokeAsync so the notification can come from any
            // thread.
            if (fix_size || fix_padding || force)
                InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Only the fact of loading reaches the panel; the child itself is not passed.
        /// </summary>
        public void NotifyChildLoaded(FrameworkElement child)
            => Parent?.NotifyChildLoaded();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<WrapPanelContent>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddMarkupContent(3, "\r\n\r\n");
                childBuilder.OpenElement(4, "div");
                // InnerStyle is read at render time, so the div reflects the current child and its
                // visibility.
                childBuilder.AddAttribute(5, "style", InnerStyle);
                childBuilder.AddMarkupContent(6, "\r\n    ");
                childBuilder.AddContent(7, ChildContent);
                childBuilder.AddMarkupContent(8, "\r\n");
                childBuilder.CloseElement();
                childBuilder.AddMarkupContent(9, "\r\n\r\n");
            }));
            builder.CloseComponent();
        }
    }
}
