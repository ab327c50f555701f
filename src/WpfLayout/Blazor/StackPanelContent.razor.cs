/*
 * Wraps one child element inside a StackPanel. On initialization it reserves a slot with the
 * cascading StackPanel, then cascades itself to its child content. It renders a div whose inline
 * style joins the child's alignment, the padding and pointer-events: none. When the child reports
 * a visibility change, the component re-renders only in the cases where that style could change.
 * Load notifications go straight to the parent panel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.RenderTree;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfLayout.Blazor
{
    public class StackPanelContent : ComponentBase, ILayoutContainer, IPanelContent, IFrameworkElementParent
    {
        [CascadingParameter]
        public StackPanel Parent { get; set; }

        [Parameter]
        public Thickness Padding { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// TrimEnd keeps the rendered style from ending with the space that the pointer-events
        /// fragment carries.
        /// </summary>
        public string InnerStyle
            => RawInnerStyle.TrimEnd();

        [Parameter]
        public CssAlignment HorizontalAlignment { get; set; } = CssAlignment.Stretch;

        [Parameter]
        public CssAlignment VerticalAlignment { get; set; } = CssAlignment.Stretch;

        /// <summary>
        /// The most recent element given to AddChild. While it is null, the alignment part of the
        /// style is empty.
        /// </summary>
        private FrameworkElement Child = null;

        protected override void OnInitialized()
        {
            // The slot is registered with the panel before any child exists; AddChild later
            // forwards the child itself.
            Parent?.AddElement();

            base.OnInitialized();
        }
    
        public virtual string RawInnerStyle
        {
            get
            {
                // The alignment fragment is recomputed from the current Child whenever the style
                // is read.
                string alignment = Child == null ? string.Empty : FrameworkElement.SingleGridDisplayAlignment(Child);
                // A collapsed child gets no padding, so it takes no space. With no child yet, the
                // padding still applies.
                string padding = (Child != null && Child.Visibility == Visibility.Collapsed) ? string.Empty : ControlTools.PaddingString(Padding);
                string no_mouse = "pointer-events: none; ";
                return alignment + padding + no_mouse;
            }
        }
    
        public bool IsHidden
        {
            get
            {
                // Without a parent panel the content counts as visible.
                if (Parent == null)
                    return false;

                return Parent.IsHidden;
            }
        }

        public System.Windows.Controls.Panel ParentPanel
         => Parent;

        public void AddChild(FrameworkElement child)
        {
            // Only the latest child is kept here, yet the panel receives every child passed in.
            Child = child;
            Parent?.AddChild(child);
        }

        public void NotifyChildVisibilityChanged(FrameworkElement child, bool force)
        {
            // Example: a child with HorizontalAlignment Left makes fix_size true and schedules a
            // render. A stretched, visible child with force false causes no render.
            bool fix_size = (child.HorizontalAlignment != WpfLayout.Blazor.HorizontalAlignment.Stretch) || (child.VerticalAlignment != WpfLayout.Blazor.VerticalAlignment.Stretch);
            // True only for a collapsed child with non-default Padding, which is the case where
            // RawInnerStyle drops the padding.
            bool fix_padding = (child.Visibility == Visibility.Collapsed) ? !Padding.IsDefault : false;
            // InvokeAsync runs StateHasChanged on the renderer's dispatcher, so callers on any
            // thread can notify.
            if (fix_size || fix_padding || force)
                InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The child argument is not passed on; the panel only learns that one of its children
        /// loaded.
        /// </summary>
        public void NotifyChildLoaded(FrameworkElement child)
            => Parent?.NotifyChildLoaded();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<StackPanelContent>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddMarkupContent(3, "\r\n\r\n");
                childBuilder.OpenElement(4, "div");
                // The style is recomputed on every render, so it follows the current Child and its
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
