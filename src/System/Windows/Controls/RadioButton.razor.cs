/*
 * Renders a radio input and its label inside a no-wrap div, and keeps the checked state and text
 * color in fields that markup parameters seed during first initialization and that bindings read
 * and write afterwards. OnFirstInit binds IsChecked two-way and Foreground one-way, giving each
 * binding the matching Read and Write methods. It then pulls the current source values in and
 * attaches the GotFocus handler named by GotFocusEvent. A browser change event flips IsChecked,
 * which pushes the new value to the binding source. Values arriving from the source go through
 * WriteIsChecked or WriteForeground, which store them and schedule a re-render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class RadioButton
        : ControlElement
    {
        //-----
        // Markup
        //-----
        [CascadingParameter]
        public override WpfLayout.Blazor.IFrameworkElementParent Parent { get; set; }

        /// <summary>
        /// This and IsCheckedFallbackValue seed the same field through InitIsCheckedField, so
        /// whichever setter runs last wins. Neither has any effect once IsFirstInit is false.
        /// </summary>
        [Parameter]
        public bool IsCheckedInit { set { InitIsCheckedField(value); } }

        [Parameter]
        public bool IsCheckedFallbackValue { set { InitIsCheckedField(value); } }

        [Parameter]
        public string IsCheckedBinding { get; set; } = string.Empty;

        [Parameter]
        public string Text { get; set; } = string.Empty;

        [Parameter]
        public string FontFamily { get; set; } = string.Empty;

        [Parameter]
        public string FontStyle { get; set; } = string.Empty;

        [Parameter]
        public string FontWeight { get; set; } = string.Empty;

        [Parameter]
        public int FontSize { get; set; } = 0;

        /// <summary>
        /// The color string becomes a brush through SolidColorBrush.FromString, then seeds the same
        /// field as ForegroundFallbackValue.
        /// </summary>
        [Parameter]
        public string ForegroundColor { set { InitForegroundField(SolidColorBrush.FromString(value)); } }

        [Parameter]
        public Brush ForegroundFallbackValue { set { InitForegroundField(value); } }

        [Parameter]
        public string ForegroundBinding { get; set; } = string.Empty;

        [Parameter]
        public string GotFocusEvent { get; set; } = string.Empty;
        // Markup

        //-----
        // Code
        //-----
        private bool IsCheckedField = false;
        private Brush ForegroundField = Brushes.Black;

        /// <summary>
        /// Filled once in OnFirstInit and shared by the input's id and the label's for attribute,
        /// which ties a click on the label to the input.
        /// </summary>
        public string RadioButtonId { get; private set; } = string.Empty;
        public WpfLayout.Blazor.Binding<bool> IsCheckedBindingResolved { get; set; } = WpfLayout.Blazor.Binding<bool>.None;
        public WpfLayout.Blazor.Binding<Brush> ForegroundBindingResolved { get; set; } = WpfLayout.Blazor.Binding<Brush>.None;

        // OnFirstInit
        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);

            // RadioButtonID
            RadioButtonId = WpfLayout.Blazor.ControlTools.CreateRadioButtonId();

            // Bindings
            IsCheckedBindingResolved = await WpfLayout.Blazor.BindingTree.ParsedBinding(Parent, DataContext, IsCheckedBinding, WriteIsChecked, ReadIsChecked, Binding<bool>.TwoWay, "RadioButton.IsChecked");
            // Foreground is one-way: the source can change the brush, but nothing here writes it
            // back because Foreground has no setter.
            ForegroundBindingResolved = await WpfLayout.Blazor.BindingTree.ParsedBinding(Parent, DataContext, ForegroundBinding, WriteForeground, ReadForeground, WpfLayout.Blazor.Binding<Brush>.OneWay, "RadioButton.Foreground");

            // Update from bindings or fallback values
            await InvokeAsync(() => { WpfLayout.Blazor.BindingTree.UpdatePropertyFromSource(IsCheckedBindingResolved); });
            await InvokeAsync(() => { WpfLayout.Blazor.BindingTree.UpdatePropertyFromSource(ForegroundBindingResolved); });

            // !!! Handlers
            GotFocus += WpfLayout.Blazor.EventTools.ResolveHandler<RoutedEventHandler>(this, GotFocusEvent);

            // Last statement
            base.SetIsFirstInitCompleted();
        }
        /// <summary>
        /// Left empty, so any call through the virtual method does nothing. First initialization
        /// ends only at the base.SetIsFirstInitCompleted() call at the end of OnFirstInit, after
        /// bindings and handlers are set up. Until then InitIsCheckedField and InitForegroundField
        /// still accept parameter values.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
        }

        // IsChecked
        private void InitIsCheckedField(bool value) { if (IsFirstInit) { IsCheckedField = value; } } // !!! Binding

        /// <summary>
        /// Setting it pushes the value to the binding source but does not request a re-render
        /// itself; the equality check skips the push when nothing changed. Changes made through the
        /// onchange EventCallback are re-rendered by Blazor after the handler returns.
        /// </summary>
        public bool IsChecked
        {
            get { return IsCheckedField; }
            set
            {
                if (IsCheckedField != value)
                {
                    IsCheckedField = value;
                    WpfLayout.Blazor.BindingTree.UpdateSourceFromProperty(IsCheckedBindingResolved);
                }
            }
        }
        public bool ReadIsChecked() { return IsCheckedField; }
        /// <summary>
        /// Called by the binding when the source changes. It stores the value and schedules a
        /// re-render through TaskDispatcher, but does not push back, so a source update cannot loop
        /// into UpdateSourceFromProperty.
        /// </summary>
        public void WriteIsChecked(bool value) // !!! Binding
        {
            if (IsCheckedField != value)
            {
                IsCheckedField = value;
                WpfLayout.TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // Foreground
        private void InitForegroundField(Brush value) { if (IsFirstInit) { ForegroundField = value; } } // !!! Binding
        /// <summary>
        /// Read-only in code: the brush changes only through markup during first initialization or
        /// through WriteForeground from the one-way binding.
        /// </summary>
        public Brush Foreground
        {
            get { return ForegroundField; }
        }
        public Brush ReadForeground() { return ForegroundField; }
        public void WriteForeground(Brush value) // !!! Binding
        {
            if (ForegroundField != value)
            {
                ForegroundField = value;
                WpfLayout.TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // Style
        protected override string DisplayType { get { return "inline"; } }
        /// <summary>
        /// Font declarations come before the base style string; each ControlTools helper turns its
        /// parameter into a CSS fragment.
        /// </summary>
        public override string RawStyle { get { return $"{FontFamilyString}{FontStyleString}{FontWeightString}{FontSizeString}{base.RawStyle}"; } }
        protected virtual string FontFamilyString { get { return WpfLayout.Blazor.ControlTools.FontFamilyString(FontFamily); } }
        protected virtual string FontStyleString { get { return WpfLayout.Blazor.ControlTools.FontStyleString(FontStyle); } }
        protected virtual string FontWeightString { get { return WpfLayout.Blazor.ControlTools.FontWeightString(FontWeight); } }
        protected virtual string FontSizeString { get { return WpfLayout.Blazor.ControlTools.FontSizeString(FontSize); } }

        // Events
        public void OnChange(ChangeEventArgs args) // 'onchange'
        {
            // !!! Invert since it's not bound
            IsChecked = !IsCheckedField;
        }
        /// <summary>
        /// The input's focus event reaches every GotFocus subscriber, including the handler
        /// resolved from GotFocusEvent, with this control as the event source.
        /// </summary>
        protected void OnGotFocus(FocusEventArgs args) { NotifyGotFocus(); } // 'onfocus'
        public event RoutedEventHandler GotFocus;
        protected void NotifyGotFocus()
        {
            // !!!
            GotFocus?.Invoke(this, new RoutedEventArgs(this));
        }

        // Render
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // pointer-events: visible lets the control take clicks even inside an element that
            // turns them off, such as ScrollViewer's inner div with pointer-events: none.
            builder.AddAttribute(1, "style", "white-space: nowrap; pointer-events: visible; " + FrameworkStyle);
            builder.AddElementReferenceCapture(2, reference => { Self = reference; });
            builder.AddMarkupContent(3, "\r\n");
            // The two branches differ only in the checked attribute and use distinct sequence
            // numbers. When IsChecked flips, the diff therefore sees a different input and
            // replaces it, so the new input's checked state matches the field.
            if (IsChecked)
            {
                builder.AddContent(4, "        ");
                builder.OpenElement(5, "input");
                builder.AddAttribute(6, "type", "radio");
                builder.AddAttribute(7, "id", RadioButtonId);
                builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
                builder.AddAttribute(9, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnGotFocus));
                builder.AddAttribute(10, "checked", true);
                builder.CloseElement();
                builder.AddMarkupContent(11, "\r\n");
            }
            else
            {
                builder.AddContent(12, "        ");
                builder.OpenElement(13, "input");
                builder.AddAttribute(14, "type", "radio");
                builder.AddAttribute(15, "id", RadioButtonId);
                builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
                builder.AddAttribute(17, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnGotFocus));
                builder.CloseElement();
                builder.AddMarkupContent(18, "\r\n");
            }
            builder.AddMarkupContent(19, "\r\n    ");
            builder.OpenElement(20, "label");
            builder.AddAttribute(21, "for", RadioButtonId);
            builder.AddAttribute(22, "style", "vertical-align: middle;");
            builder.AddContent(23, Text);
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n");
            builder.CloseElement();
        }
        // Code

    }
}
