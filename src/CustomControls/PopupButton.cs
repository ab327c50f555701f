/*
 * Renders a header button with a popup block beneath it. It keeps IsExpanded, Header and Content
 * in private fields, fed first by the Init and FallbackValue parameters, then by bindings resolved
 * in OnFirstInit, and for IsExpanded also by clicks. A binding writes through the Write methods,
 * which only schedule a re-render. The IsExpanded setter instead pushes the value back to its
 * source. The render tree cascades the control to the ButtonPart and PopupPart rendered inside it.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Windows;
using System.Windows.Controls;
using WpfLayout;
using WpfLayout.Blazor;

namespace CustomControls
{
    /// <summary>
    /// A button with a header that opens a popup below it. The button half is a ButtonPart, the
    /// popup half a PopupPart showing Content through the DataTemplate named by ContentTemplateKey.
    /// Toggles like Expander, and writes IsExpanded back to its binding.
    /// </summary>
    public class PopupButton : ControlElement
    {
        [CascadingParameter]
        public override IFrameworkElementParent? Parent { get; set; }

        /// <summary>
        /// Init and FallbackValue feed the same field, so when both are given the one assigned last
        /// wins. Both pass through the Init methods, which ignore them once IsFirstInit is false.
        /// </summary>
        [Parameter] public bool IsExpandedInit { set => InitIsExpandedField(value); }
        [Parameter] public bool IsExpandedFallbackValue { set => InitIsExpandedField(value); }
        [Parameter] public string HeaderInit { set => InitHeaderField(value); }
        [Parameter] public string HeaderFallbackValue { set => InitHeaderField(value); }
        [Parameter] public object ContentFallbackValue { set => InitContentField(value); }

        [Parameter] public string IsExpandedBinding { get; set; } = string.Empty;
        [Parameter] public string HeaderBinding { get; set; } = string.Empty;
        [Parameter] public string ContentBinding { get; set; } = string.Empty;
        [Parameter] public string ContentTemplateKey { get; set; } = string.Empty;
        [Parameter] public string GotFocusEvent { get; set; } = string.Empty;
        [Parameter] public string FontFamily { get; set; } = string.Empty;
        [Parameter] public string FontStyle { get; set; } = string.Empty;
        [Parameter] public string FontWeight { get; set; } = string.Empty;
        [Parameter] public int FontSize { get; set; }
        [Parameter] public string PopupPaddingLeft { get; set; } = "0px";
        [Parameter] public string PopupPaddingTop { get; set; } = "0px";
        [Parameter] public double PopupWidth { get; set; } = double.NaN;

        public Binding<bool> IsExpandedBindingResolved { get; set; } = Binding<bool>.None;
        public Binding<string> HeaderBindingResolved { get; set; } = Binding<string>.None;
        public Binding<object> ContentBindingResolved { get; set; } = Binding<object>.None;

        /// <summary>
        /// The bindings are resolved after FirstInit(Parent) has run. IsExpanded is the only
        /// two-way binding; Header and Content are one-way. Each binding's source value is then
        /// pulled in, and only after that is first initialization marked complete.
        /// </summary>
        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);
            IsExpandedBindingResolved = await BindingTree.ParsedBinding<bool>(Parent, DataContext, IsExpandedBinding, WriteIsExpanded, ReadIsExpanded, Binding<bool>.TwoWay, "PopupButton.IsExpanded");
            HeaderBindingResolved = await BindingTree.ParsedBinding<string>(Parent, DataContext, HeaderBinding, WriteHeader, ReadHeader, Binding<string>.OneWay, "PopupButton.Header");
            ContentBindingResolved = await BindingTree.ParsedBinding<object>(Parent, DataContext, ContentBinding, WriteContent, ReadContent, Binding<object>.OneWay, "PopupButton.Content");

            // Each update runs through InvokeAsync, and the three run in turn, each awaited before
            // the next starts.
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(IsExpandedBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(HeaderBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ContentBindingResolved));

            // Looks up the handler by the method name in GotFocusEvent and attaches it to
            // GotFocus, which OnGotFocus raises.
            GotFocus += EventTools.ResolveHandler<RoutedEventHandler>(this, GotFocusEvent);

            // Calls the base version directly because this class overrides SetIsFirstInitCompleted
            // with an empty body. The flag is therefore set here, at the very end, and not by any
            // call through the virtual method.
            base.SetIsFirstInitCompleted();
        }

        protected override void SetIsFirstInitCompleted()
        {
        }

        bool IsExpandedField = false;

        void InitIsExpandedField(bool value)
        {
            // Once first initialization is over, a re-render that passes the same parameters again
            // cannot overwrite a bound or clicked value.
            if (IsFirstInit)
                IsExpandedField = value;
        }

        /// <summary>
        /// The setter writes back to the binding source; WriteIsExpanded, used by the binding
        /// itself, only re-renders.
        /// </summary>
        public bool IsExpanded
        {
            get => IsExpandedField;
            set
            {
                // Equal values are dropped, so assigning the current value never writes to the
                // binding source.
                if (IsExpandedField != value)
                {
                    IsExpandedField = value;
                    // Pushes the new value to the bound source. The setter itself does not
                    // re-render, so callers such as OnMouseUp request that.
                    BindingTree.UpdateSourceFromProperty(IsExpandedBindingResolved);
                }
            }
        }

        public bool ReadIsExpanded() => IsExpandedField;

        /// <summary>
        /// Called by the binding when its source changes. It updates the field and schedules a
        /// re-render without writing back, so a source change is not echoed to the source.
        /// </summary>
        public void WriteIsExpanded(bool value)
        {
            if (IsExpandedField != value)
            {
                IsExpandedField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        string HeaderField = string.Empty;

        void InitHeaderField(string value)
        {
            if (IsFirstInit)
                HeaderField = value;
        }

        public string Header => HeaderField;

        public string ReadHeader() => HeaderField;

        public void WriteHeader(string value)
        {
            if (HeaderField != value)
            {
                HeaderField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        object? ContentField = null;

        void InitContentField(object? value)
        {
            if (IsFirstInit)
                ContentField = value;
        }

        public object? Content => ContentField;

        public object? ReadContent() => ContentField;

        public void WriteContent(object? value)
        {
            // On object, != compares references. A different instance re-renders even if its value
            // is equal, while the same instance changed in place does not.
            if (ContentField != value)
            {
                ContentField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        DataTemplate? ResolvedContentTemplate;

        /// <summary>
        /// The Layout of the DataTemplate named by ContentTemplateKey; throws for a missing key.
        /// </summary>
        public Type? ContentTemplateHostType
        {
            get
            {
                // The template is looked up once and cached, so a later change to
                // ContentTemplateKey is not seen. A missing key, or a resource that is not a
                // DataTemplate, throws NullReferenceException.
                ResolvedContentTemplate ??= ResourceTree.FindResource(Parent, ContentTemplateKey) as DataTemplate ?? throw new NullReferenceException($"Invalid data template resource key {ContentTemplateKey}");
                return ResolvedContentTemplate.Layout;
            }
        }

        protected override string DisplayType => string.Empty;

        /// <summary>
        /// The same six images as Expander, chosen the same way.
        /// </summary>
        public string ImageNormalIdle => IsExpanded ? (IsPressed ? "images/popupbutton_inverse_selected.png" : (IsHover ? "images/popupbutton_inverse_hover.png" : "images/popupbutton_inverse_idle.png")) : (IsPressed ? "images/popupbutton_normal_selected.png" : (IsHover ? "images/popupbutton_normal_hover.png" : "images/popupbutton_normal_idle.png"));

        /// <summary>
        /// TrimEnd removes the space left after the last declaration.
        /// </summary>
        public string HeaderStyle => RawHeaderStyle.TrimEnd();
        protected virtual string RawHeaderStyle => $"white-space: nowrap; {ControlTools.FontFamilyString(FontFamily)}{ControlTools.FontStyleString(FontStyle)}{ControlTools.FontWeightString(FontWeight)}{ControlTools.FontSizeString(FontSize)}";

        /// <summary>
        /// Declarations without the trailing ";", as PopupPart writes them.
        /// </summary>
        public string PopupWidthString => double.IsNaN(PopupWidth) ? "width: auto" : $"width: {ControlTools.DoubleString(PopupWidth)}px";

        public string PopupHeight => "height: auto";

        /// <summary>
        /// A click toggles IsExpanded through its setter, which writes the new state back to a
        /// two-way source, and then re-renders. For example, false becomes true, and
        /// ImageNormalIdle switches to the inverse images.
        /// </summary>
        public override void OnMouseUp() { base.OnMouseUp(); IsExpanded = !IsExpanded; InvokeAsync(StateHasChanged); }

        public void OnGotFocus(FocusEventArgs args)
        {
            GotFocus?.Invoke(this, new RoutedEventArgs(this));
        }

        public event RoutedEventHandler? GotFocus;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cascades this control so that ButtonPart and PopupPart, rendered inside it, receive
            // it.
            builder.OpenComponent<CascadingValue<PopupButton>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                // While the control is not visible, ResetSelf runs and the cascade renders no
                // content.
                if (!IsVisible)
                {
                    ResetSelf();
                    return;
                }

                content.OpenElement(3, "div");
                content.AddAttribute(4, "style", "display: flex; flex-direction: column; " + FrameworkStyle);
                content.AddElementReferenceCapture(5, value => Self = value);
                content.OpenElement(6, "div");
                // pointer-events: visible lets the header row take mouse events.
                content.AddAttribute(7, "style", "display: flex; flex-direction: row; align-items: stretch; pointer-events: visible;");
                content.OpenComponent<ButtonPart>(8);
                content.CloseComponent();
                content.CloseElement();
                // A block below the header: the popup's absolute box starts where this block does.
                content.OpenElement(9, "div");
                content.AddAttribute(10, "class", "popupbutton-popup");
                content.OpenComponent<PopupPart>(11);
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
