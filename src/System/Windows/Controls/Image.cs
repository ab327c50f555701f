/*
 * Shows a picture inside a div. The address comes either straight from a one-way binding or from a
 * BitmapImage resource found under the key held in Source. Source is set by parameters during
 * first init, or later by the binding through WriteSource. SourceUri decides at render time which
 * of the two meanings applies. A hidden image renders nothing and resets its element reference.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout.Blazor;
using static WpfLayout.TaskDispatcher;
using System.Windows;
using System.Windows.Media.Imaging;

using ImageFormat = System.Windows.Media.Imaging.BitmapImage;

namespace System.Windows.Controls
{
    public class Image : FrameworkElement
    {
        [CascadingParameter]
        public override IFrameworkElementParent Parent { get; set; }

        [Parameter]
        public string SourceInit
        {
            // Only honoured while first init runs. SourceFallbackValue writes the same field, so
            // whichever setter runs last wins.
            set => InitSourceField(value);
        }

        public Binding<string> SourceBindingResolved { get; set; } = Binding<string>.None;

        private string SourceField = string.Empty;

        [Parameter]
        public string SourceBinding { get;set; } = string.Empty;

        [Parameter]
        public string SourceFallbackValue
        {
            set => InitSourceField(value);
        }

        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);

            // The binding is resolved first and its value pulled; first init is marked complete
            // only after that.
            SourceBindingResolved = await BindingTree.ParsedBinding<string>(Parent, DataContext, SourceBinding, WriteSource, ReadSource, Binding<string>.OneWay, "Image.Source");
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(SourceBindingResolved));

            base.SetIsFirstInitCompleted();
        }

        protected override void SetIsFirstInitCompleted()
        {
        }

        private void InitSourceField(string value)
        {
            if (IsFirstInit) SourceField = value;
        }

        public string Source => SourceField;

        public string ReadSource()
        {
            return SourceField;
        }

        public void WriteSource(string value)
        {
            if (SourceField != value)
            {
                SourceField = value;
                StateHasChangedAsync(this);
            }
        }

        protected override string DisplayType => string.Empty;

        public override string RawStyle => base.RawStyle;

        /// <summary>
        /// Holds the resource found for the key after the first lookup.
        /// </summary>
        BitmapImage ResolvedSource = null;

        public string SourceUri
        {
            get
            {
                string source;
                // With a binding, the string itself is used as the URI. Otherwise it is treated as
                // a resource key.
                if (SourceBindingResolved != Binding<string>.None) source = Source;
                else
                {
                    // The lookup runs once and is cached, so a later change to Source is not
                    // looked up again. A missing key, or a resource that is not a BitmapImage,
                    // throws.
                    ResolvedSource ??= ResourceTree.FindResource(Parent, Source) as ImageFormat ?? throw new NullReferenceException($"Invalid image resource key '{Source}'.");
                    source = ResolvedSource.UriSource;
                }
                return source;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // When not visible, nothing is rendered and ResetSelf clears the element reference.
            if (IsVisible)
            {
                __builder.AddContent(0, "    ");
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "style", "pointer-events: visible; " + FrameworkStyle);
                __builder.AddElementReferenceCapture(3, (__value) => { Self = __value; });
                __builder.AddMarkupContent(4, "\r\n        ");
                __builder.OpenElement(5, "img");
                __builder.AddAttribute(6, "style", "width: 100%;");
                // SourceUri is evaluated here, so a bad resource key surfaces as an exception
                // during rendering.
                __builder.AddAttribute(7, "src", SourceUri);
                __builder.AddAttribute(8, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
                __builder.CloseElement();
                __builder.AddMarkupContent(9, "\r\n\r\n        ");
                __builder.OpenComponent<WpfLayout.Blazor.ContextMenuPresenter>(10);
                // The context menu presenter is kept in MenuPresenter.
                __builder.AddComponentReferenceCapture(11, (__value) => { MenuPresenter = (WpfLayout.Blazor.ContextMenuPresenter)__value; });
                __builder.CloseComponent();
                __builder.AddMarkupContent(12, "\r\n\r\n    ");
                __builder.CloseElement();
                __builder.AddMarkupContent(13, "\r\n");
            }
            else ResetSelf();
        }
    }
}
