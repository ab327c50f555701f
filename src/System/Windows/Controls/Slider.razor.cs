/*
 * Renders a browser range input whose minimum, maximum and value are stored as integers scaled by
 * Scale. Since the range input steps by 1 by default, the slider moves in hundredths of the double
 * values exposed to code and bindings. All three are seeded by markup during first initialization,
 * then bound two-way and pulled from their sources in the order Minimum, Maximum, Value. Each
 * quantity has a double property and an Int property that both push changes to the source. Its
 * Read and Write methods are handed to the binding, where Write stores a source value and
 * schedules a re-render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace System.Windows.Controls
{
    public class Slider
        : ControlElement
    {
        //-----
        // Markup
        //-----
        [CascadingParameter]
        public override WpfLayout.Blazor.IFrameworkElementParent Parent { get; set; }

        /// <summary>
        /// Init and FallbackValue seed the same field and are ignored after first initialization;
        /// the last setter to run wins.
        /// </summary>
        [Parameter]
        public double MinimumInit { set { InitMinimumField(value); } }

        [Parameter]
        public double MinimumFallbackValue { set { InitMinimumField(value); } }

        [Parameter]
        public string MinimumBinding { get; set; } = string.Empty;

        [Parameter]
        public double MaximumInit { set { InitMaximumField(value); } }

        [Parameter]
        public double MaximumFallbackValue { set { InitMaximumField(value); } }

        [Parameter]
        public string MaximumBinding { get; set; } = string.Empty;

        [Parameter]
        public double ValueInit { set { InitValueField(value); } }

        [Parameter]
        public double ValueFallbackValue { set { InitValueField(value); } }

        [Parameter]
        public string ValueBinding { get; set; } = string.Empty;

        [Parameter]
        public WpfLayout.Blazor.Orientation Orientation { get; set; } = WpfLayout.Blazor.Orientation.Horizontal;
        // Markup

        //-----
        // Code
        //-----
        public const double Scale = 100.0;

        /// <summary>
        /// Every stored field equals the double times Scale, cut toward zero once floating-point
        /// error is rounded away: 1.234 is stored as 123 and read back as 1.23, 2.3 as 230;
        /// -0.019 becomes -1.
        /// </summary>
        private int MinimumField = 0;
        private int MaximumField = 0;
        private int ValueField = 0;

        /// <summary>
        /// Each starts as None until OnFirstInit parses the binding string with the matching Read
        /// and Write pair.
        /// </summary>
        public WpfLayout.Blazor.Binding<double> MinimumBindingResolved { get; set; } = WpfLayout.Blazor.Binding<double>.None;
        public WpfLayout.Blazor.Binding<double> MaximumBindingResolved { get; set; } = WpfLayout.Blazor.Binding<double>.None;
        public WpfLayout.Blazor.Binding<double> ValueBindingResolved { get; set; } = WpfLayout.Blazor.Binding<double>.None;

        // OnFirstInit
        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);

            // Bindings
            MinimumBindingResolved = await WpfLayout.Blazor.BindingTree.ParsedBinding(Parent, DataContext, MinimumBinding, WriteMinimum, ReadMinimum, Binding<double>.TwoWay, "Slider.Minimum");
            MaximumBindingResolved = await WpfLayout.Blazor.BindingTree.ParsedBinding(Parent, DataContext, MaximumBinding, WriteMaximum, ReadMaximum, Binding<double>.TwoWay, "Slider.Maximum");
            ValueBindingResolved = await WpfLayout.Blazor.BindingTree.ParsedBinding(Parent, DataContext, ValueBinding, WriteValue, ReadValue, Binding<double>.TwoWay, "Slider.Value");

            // Update from bindings or fallback values
            await InvokeAsync(() => { WpfLayout.Blazor.BindingTree.UpdatePropertyFromSource(MinimumBindingResolved); });
            await InvokeAsync(() => { WpfLayout.Blazor.BindingTree.UpdatePropertyFromSource(MaximumBindingResolved); });
            // Value is pulled last, after both limits have been taken from their sources.
            await InvokeAsync(() => { WpfLayout.Blazor.BindingTree.UpdatePropertyFromSource(ValueBindingResolved); });

            // Last statement
            base.SetIsFirstInitCompleted();
        }
        /// <summary>
        /// Left empty, so only the explicit base call at the end of OnFirstInit ends first
        /// initialization.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
        }

        // Minimum
        private void InitMinimumField(double value) { if (IsFirstInit) { MinimumField = (int)Math.Round(value * Scale, 9); } } // !!! Binding
        public double Minimum
        {
            // Dividing by the double constant gives double division, so a stored 29 reads back as
            // 0.29.
            get { return (MinimumField / Scale); }
            set
            {
                // Rounding to 9 decimals removes representation error before the cast truncates:
                // 0.29 * 100 evaluates to 28.999999999999996, which rounds to 29.0 and is stored
                // as 29 rather than 28.
                int newValue = (int)Math.Round(value * Scale, 9);
                if (MinimumField != newValue)
                {
                    MinimumField = newValue;
                    WpfLayout.Blazor.BindingTree.UpdateSourceFromProperty(MinimumBindingResolved);
                }
            }
        }
        /// <summary>
        /// Exchanges the raw scaled integer with the range input. Setting it pushes the value to
        /// the binding source without a re-render of its own.
        /// </summary>
        public int IntMinimum
        {
            get { return MinimumField; }
            set
            {
                if (MinimumField != value)
                {
                    MinimumField = value;
                    WpfLayout.Blazor.BindingTree.UpdateSourceFromProperty(MinimumBindingResolved);
                }
            }
        }
        public double ReadMinimum() { return (MinimumField / Scale); }
        /// <summary>
        /// Called by the binding when the source changes. It converts with the same rounding as the
        /// setters and re-renders only if the stored integer changes, so 1.234 and 1.231 both give
        /// 123 and count as equal.
        /// </summary>
        public void WriteMinimum(double value) // !!! Binding
        {
            int newValue = (int)Math.Round(value * Scale, 9);
            if (MinimumField != newValue)
            {
                MinimumField = newValue;
                WpfLayout.TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // Maximum
        private void InitMaximumField(double value) { if (IsFirstInit) { MaximumField = (int)Math.Round(value * Scale, 9); } } // !!! Binding
        public double Maximum
        {
            get { return (MaximumField / Scale); }
            set
            {
                int newValue = (int)Math.Round(value * Scale, 9);
                if (MaximumField != newValue)
                {
                    MaximumField = newValue;
                    WpfLayout.Blazor.BindingTree.UpdateSourceFromProperty(MaximumBindingResolved);
                }
            }
        }
        public int IntMaximum
        {
            get { return MaximumField; }
            set
            {
                if (MaximumField != value)
                {
                    MaximumField = value;
                    WpfLayout.Blazor.BindingTree.UpdateSourceFromProperty(MaximumBindingResolved);
                }
            }
        }
        public double ReadMaximum() { return (MaximumField / Scale); }
        public void WriteMaximum(double value) // !!! Binding
        {
            int newValue = (int)Math.Round(value * Scale, 9);
            if (MaximumField != newValue)
            {
                MaximumField = newValue;
                WpfLayout.TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // Value
        private void InitValueField(double value) { if (IsFirstInit) { ValueField = (int)Math.Round(value * Scale, 9); } } // !!! Binding
        public double Value
        {
            get { return (ValueField / Scale); }
            set
            {
                int newValue = (int)Math.Round(value * Scale, 9);
                if (ValueField != newValue)
                {
                    ValueField = newValue;
                    WpfLayout.Blazor.BindingTree.UpdateSourceFromProperty(ValueBindingResolved);
                }
            }
        }
        /// <summary>
        /// The oninput binder writes here on every input event while the thumb moves, so each step
        /// reaches the source at once.
        /// </summary>
        public int IntValue
        {
            get { return ValueField; }
            set
            {
                if (ValueField != value)
                {
                    ValueField = value;
                    WpfLayout.Blazor.BindingTree.UpdateSourceFromProperty(ValueBindingResolved);
                }
            }
        }
        public double ReadValue() { return (ValueField / Scale); }
        public void WriteValue(double value) // !!! Binding
        {
            int newValue = (int)Math.Round(value * Scale, 9);
            if (ValueField != newValue)
            {
                ValueField = newValue;
                WpfLayout.TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // Style
        protected override string DisplayType { get { return "inline"; } }

        // Render
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // pointer-events: visible restores clicks inside containers that turn them off.
            builder.AddAttribute(1, "style", "pointer-events: visible; " + FrameworkStyle);
            builder.AddElementReferenceCapture(2, reference => { Self = reference; });
            builder.AddMarkupContent(3, "\r\n    ");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "range");
            // Example: Minimum 0, Maximum 1 and Value 0.5 render min=0, max=100 and value=50;
            // dragging to 73 sets IntValue to 73, which Value reads as 0.73.
            builder.AddAttribute(6, "min", IntMinimum);
            builder.AddAttribute(7, "max", IntMaximum);
            // SetUpdatesAttributeName below marks value as the attribute this event updates, so
            // the renderer keeps the DOM value in step with IntValue.
            builder.AddAttribute(8, "value", BindConverter.FormatValue(IntValue));
            // The binder converts the input's text to int and goes through IntValue's setter
            // rather than the field, so the change is pushed to the source.
            builder.AddAttribute(9, "oninput", EventCallback.Factory.CreateBinder(this, (int newValue) => { IntValue = newValue; }, IntValue));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n");
            builder.CloseElement();
        }
        // Code

    }
}
