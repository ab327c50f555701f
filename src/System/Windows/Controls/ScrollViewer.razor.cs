/*
 * Wraps a single child in two nested divs: an outer, relatively positioned box whose scroll styles
 * come from the two scroll-bar visibility settings, and an inner box that fills it absolutely and
 * applies padding and the child's alignment. It cascades itself to its content and exposes
 * AddChild, NotifyChildLoaded and NotifyChildVisibilityChanged for the child. Its own loaded
 * notification waits until it has rendered and either the child has loaded or it is not visible.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using WpfLayout.Blazor;
using System.Threading.Tasks;
using System.Windows;

namespace System.Windows.Controls
{
    public class ScrollViewer
        : FrameworkElement
        , WpfLayout.Blazor.ILayoutContainer, IFrameworkElementParent
    {
        //-----
        // Markup
        //-----
        [CascadingParameter]
        public override WpfLayout.Blazor.IFrameworkElementParent Parent { get; set; }

        // Padding
        [Parameter]
        public Thickness Padding { get; set; }

        // ScrollBarVisibility
        [Parameter]
        public WpfLayout.Blazor.ScrollBarVisibility HorizontalScrollBarVisibility { get; set; } = WpfLayout.Blazor.ScrollBarVisibility.Hidden;
        [Parameter]
        public WpfLayout.Blazor.ScrollBarVisibility VerticalScrollBarVisibility { get; set; } = WpfLayout.Blazor.ScrollBarVisibility.Visible;

        // ChildContent
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        // Markup

        //-----
        // Code
        //-----
        public string PaddingString { get; private set; } = string.Empty;

        /// <summary>
        /// IsLoaded makes the base notification fire at most once. IsChildLoaded and IsRendered are
        /// the two conditions it waits for, and neither is reset here.
        /// </summary>
        private bool IsLoaded = false;
        public bool IsChildLoaded = false; // !!! public
        public bool IsRendered = false;

        // OnFirstInit
        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);
        }

        /// <summary>
        /// Intercepts this element's own loaded notification: it only records IsRendered and lets
        /// NotifyWhenLoaded decide when base.NotifyThisElementLoaded runs.
        /// </summary>
        protected override void NotifyThisElementLoaded()
        {
            IsRendered = true; // !!!

            NotifyWhenLoaded();
        }
        /// <summary>
        /// Runs from both NotifyThisElementLoaded and NotifyChildLoaded, so their order does not
        /// matter: whichever arrives second triggers the base notification. When IsVisible is
        /// false, the render tree emits no ChildContent, so the child may never load and the
        /// rendered state alone is enough.
        /// </summary>
        private void NotifyWhenLoaded() // !!! private
        {
            if (!IsLoaded && IsRendered)
            {
                if (IsChildLoaded || !IsVisible)
                {
                    IsLoaded = true;
                    base.NotifyThisElementLoaded();
                }
            }
        }

        // Style
        protected override string DisplayType { get { return string.Empty; } }
        public override string RawStyle { get { return HorizontalScrollString + VerticalScrollString + base.RawStyle; } }
        protected virtual string HorizontalScrollString { get { return WpfLayout.Blazor.ControlTools.HorizontalScrollString(HorizontalScrollBarVisibility); } }
        protected virtual string VerticalScrollString { get { return WpfLayout.Blazor.ControlTools.VerticalScrollString(VerticalScrollBarVisibility); } }
        /// <summary>
        /// Trims the trailing space left by the last fragment, pointer-events: none; .
        /// </summary>
        public string InnerStyle // !!! Not protected
        {
            get { return RawInnerStyle.TrimEnd(); }
        }
        public virtual string RawInnerStyle // !!! Not protected
        {
            get
            {
                // Alignment comes from the single child. Padding is dropped only when a child
                // exists and is Collapsed; with no child, padding still applies. pointer-events:
                // none keeps the full-size inner box from catching clicks that should reach what
                // lies beneath, while child elements can turn them back on.
                string childAlignment = (Child is null ? string.Empty : SingleGridDisplayAlignment(Child));
                string paddingString = (((Child is null) || (Child.Visibility != Visibility.Collapsed)) ? WpfLayout.Blazor.ControlTools.PaddingString(Padding) : string.Empty);
                string pointerEvents = $"pointer-events: none; ";
                return $"position: absolute; top: 0; left: 0; width: 100%; height: 100%; {childAlignment}{paddingString}{pointerEvents}";
            }
        }
        /// <summary>
        /// True when this element's Visibility is Hidden or when the parent, if it is a layout
        /// container, reports IsHidden.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                if (this.Visibility is Visibility.Hidden) { return true; }
                if ((Parent is WpfLayout.Blazor.ILayoutContainer parentLayoutContainer) && parentLayoutContainer.IsHidden) { return true; }
                return false;
            }
        }

        // Children
        public FrameworkElement Child { get; private set; } = null;

        /// <summary>
        /// Holds only one child; a later call replaces the earlier one.
        /// </summary>
        public void AddChild(FrameworkElement child)
        {
            Child = child;
        }

        /// <summary>
        /// Re-renders only when the inner style could change: a non-stretch alignment on either
        /// axis, a Collapsed child with non-default Padding (whose padding is then dropped), or
        /// force.
        /// </summary>
        public void NotifyChildVisibilityChanged(FrameworkElement child, bool force)
        {
            // !!! Only necessary in certain situations
            if (((child.HorizontalAlignment is not WpfLayout.Blazor.HorizontalAlignment.Stretch) || (child.VerticalAlignment is not WpfLayout.Blazor.VerticalAlignment.Stretch) || (child.Visibility is Visibility.Collapsed && !Padding.IsDefault) || force))
            { InvokeAsync(StateHasChanged); }
        }

        public void NotifyChildLoaded(FrameworkElement child)
        {
            IsChildLoaded = true; // !!!
            NotifyWhenLoaded();
        }

        // Render
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cascades this instance as CascadingValue<ScrollViewer> so descendants can reach the
            // container.
            builder.OpenComponent<CascadingValue<ScrollViewer>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(3, "\r\n\r\n");
                // When not visible, neither div nor ChildContent is rendered.
                if (IsVisible)
                {
                    content.AddContent(4, "    ");
                    content.OpenElement(5, "div");
                    content.AddAttribute(6, "style", "pointer-events: visible; position: relative; " + FrameworkStyle);
                    content.AddElementReferenceCapture(7, reference => { Self = reference; });
                    content.AddMarkupContent(8, "\r\n        ");
                    content.OpenElement(9, "div");
                    content.AddAttribute(10, "style", InnerStyle);
                    content.AddMarkupContent(11, "\r\n            ");
                    content.AddContent(12, ChildContent);
                    content.AddMarkupContent(13, "\r\n        ");
                    content.CloseElement();
                    content.AddMarkupContent(14, "\r\n    ");
                    content.CloseElement();
                    content.AddMarkupContent(15, "\r\n");
                }
                content.AddMarkupContent(16, "    \r\n");
            }));
            builder.CloseComponent();
        }

        // Code
    }
}
