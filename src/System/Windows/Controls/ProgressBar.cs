/*
 * Shows a progress bar whose Minimum, Maximum and Value are stored as integers scaled by Scale,
 * that is in hundredths. First initialization resolves three TwoWay bindings, each given its Read
 * and Write pair, and asks each to update the control from its source. Write methods from the
 * source store the scaled value and request a re-render on change. The public double and Int
 * setters instead store the value and push it back to the source. Rendering draws an HTML progress
 * element offset by Minimum.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using WpfLayout;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
    // same as Slider
    public class ProgressBar : ControlElement
    {
        // type restrictions
        public const double Scale = 100;

        /// <summary>
        /// Cascaded from the enclosing element and used to resolve the bindings.
        /// </summary>
        [CascadingParameter]
        public override IFrameworkElementParent Parent { get; set; }

        // *************************************************

        [Parameter]
        public double MinimumInit
        {
            // Write-only: InitMinimumField accepts it only during first initialization, and
            // MinimumFallbackValue writes the same field, so the later assignment wins.
            set
            {
                InitMinimumField(value);
            }
        }

        [Parameter]
        public double MinimumFallbackValue
        {
            set
            {
                InitMinimumField(value);
            }
        }

        /// <summary>
        /// Kept so the property setters can push changes back to the source.
        /// </summary>
        public Binding<double> MinimumBindingResolved { get; set; } = Binding<double>.None;

        [Parameter]
        public double MaximumInit
        {
            set
            {
                InitMaximumField(value);
            }
        }

        [Parameter]
        public double MaximumFallbackValue
        {
            set
            {
                InitMaximumField(value);
            }
        }

        public Binding<double> MaximumBindingResolved { get; set; } = Binding<double>.None;

        [Parameter]
        public double ValueInit
        {
            set
            {
                InitValueField(value);
            }
        }

        [Parameter]
        public double ValueFallbackValue
        {
            set
            {
                InitValueField(value);
            }
        }

        public Binding<double> ValueBindingResolved { get; set; } = Binding<double>.None;

        [Parameter]
        public Thickness BorderThickness { get; set; }

        // Orientation

        [Parameter]
        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        // **************************************************

        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);

            // All three are TwoWay, so the Minimum, Maximum and Value setters on this control
            // write back to their sources.
            MinimumBindingResolved = await BindingTree.ParsedBinding<double>(Parent, DataContext, MinimumBinding, WriteMinimum, ReadMinimum, Binding<double>.TwoWay, "ProgressBar.Minimum");
            MaximumBindingResolved = await BindingTree.ParsedBinding<double>(Parent, DataContext, MaximumBinding, WriteMaximum, ReadMaximum, Binding<double>.TwoWay, "ProgressBar.Maximum");
            ValueBindingResolved = await BindingTree.ParsedBinding<double>(Parent, DataContext, ValueBinding, WriteValue, ReadValue, Binding<double>.TwoWay, "ProgressBar.Value");

            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(MinimumBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(MaximumBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ValueBindingResolved));

            // As the empty override below implies, first init is marked complete only here, after
            // all three source values were applied.
            base.SetIsFirstInitCompleted();
        }

        protected override void SetIsFirstInitCompleted()
        {
            // Nothing
        }

        // ***********************************************************

        private int MinimumField;

        /// <summary>
        /// The double is scaled and rounded to 9 decimals before the int cast truncates the rest:
        /// 0.29 * 100 gives 28.999999999999996, rounding makes it 29, whereas the bare cast would
        /// give 28; 0.256 gives 25.6 and then 25.
        /// </summary>
        private void InitMinimumField(double value)
        {
            if (IsFirstInit)
            {
                MinimumField = (int)Math.Round(value * Scale, 9);
            }
        }

        public double Minimum
        {
            get
            {
                // Scale is a double, so this divides in floating point: 25 / 100.0 is 0.25, not 0.
                return MinimumField / Scale;
            }
            set
            {
                // Changes are compared after scaling, so 0.251 and 0.25 both become 25 and count
                // as no change. A real change is pushed to the source but requests no re-render
                // here, unlike WriteMinimum.
                int newValue = (int)Math.Round(value * Scale, 9);

                if (MinimumField != newValue)
                {
                    MinimumField = newValue;
                    BindingTree.UpdateSourceFromProperty(MinimumBindingResolved);
                }
            }
        }

        /// <summary>
        /// Raw scaled value: setting 150 means a Minimum of 1.5.
        /// </summary>
        public int IntMinimum
        {
            get
            {
                return MinimumField;
            }
            set
            {
                if (MinimumField != value)
                {
                    MinimumField = value;
                    BindingTree.UpdateSourceFromProperty(MinimumBindingResolved);
                }
            }
        }

        [Parameter]
        public string MinimumBinding { get; set; } = string.Empty;

        public double ReadMinimum()
        {
            return MinimumField / Scale;
        }

        /// <summary>
        /// Write half of the binding pair: stores the scaled value and re-renders, without pushing
        /// back to the source it came from.
        /// </summary>
        public void WriteMinimum(double value)
        {
            int newValue = (int)Math.Round(value * Scale, 9);

            if (MinimumField != newValue)
            {
                MinimumField = newValue;

                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // ***********************************************************

        private int MaximumField;

        /// <summary>
        /// Same scaling and first-init rule as InitMinimumField.
        /// </summary>
        private void InitMaximumField(double value)
        {
            if (IsFirstInit)
            {
                MaximumField = (int)Math.Round(value * Scale, 9);
            }
        }

        public double Maximum
        {
            get
            {
                return MaximumField / Scale;
            }
            set
            {
                // Same scaling and change rule as the Minimum setter.
                int newValue = (int)Math.Round(value * Scale, 9);

                if (MaximumField != newValue)
                {
                    MaximumField = newValue;
                    BindingTree.UpdateSourceFromProperty(MaximumBindingResolved);
                }
            }
        }

        public int IntMaximum
        {
            get
            {
                return MaximumField;
            }
            set
            {
                if (MaximumField != value)
                {
                    MaximumField = value;
                    BindingTree.UpdateSourceFromProperty(MaximumBindingResolved);
                }
            }
        }

        [Parameter]
        public string MaximumBinding { get; set; } = string.Empty;

        public double ReadMaximum()
        {
            return MaximumField / Scale;
        }

        /// <summary>
        /// Same as WriteMinimum, for the upper bound.
        /// </summary>
        public void WriteMaximum(double value)
        {
            int newValue = (int)Math.Round(value * Scale, 9);

            if (MaximumField != newValue)
            {
                MaximumField = newValue;

                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // ***********************************************************

        private int ValueField;

        /// <summary>
        /// Same scaling and first-init rule as InitMinimumField.
        /// </summary>
        private void InitValueField(double value)
        {
            if (IsFirstInit)
            {
                ValueField = (int)Math.Round(value * Scale, 9);
            }
        }

        public double Value
        {
            get
            {
                return ValueField / Scale;
            }
            set
            {
                // No clamping: a Value outside Minimum..Maximum is stored as given.
                int newValue = (int)Math.Round(value * Scale, 9);

                if (ValueField != newValue)
                {
                    ValueField = newValue;
                    BindingTree.UpdateSourceFromProperty(ValueBindingResolved);
                }
            }
        }

        /// <summary>
        /// Raw hundredths: 75 means a Value of 0.75.
        /// </summary>
        public int IntValue
        {
            get
            {
                return ValueField;
            }
            set
            {
                if (ValueField != value)
                {
                    ValueField = value;
                    BindingTree.UpdateSourceFromProperty(ValueBindingResolved);
                }
            }
        }

        [Parameter]
        public string ValueBinding { get; set; } = string.Empty;

        public double ReadValue()
        {
            return ValueField / Scale;
        }

        /// <summary>
        /// Write half of the Value binding pair; re-renders on change without pushing back.
        /// </summary>
        public void WriteValue(double value)
        {
            int newValue = (int)Math.Round(value * Scale, 9);

            if (ValueField != newValue)
            {
                ValueField = newValue;

                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // ***********************************************************

        protected override string DisplayType => "inline";

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", FrameworkStyle);
            // Self receives the reference to the outer div.
            __builder.AddElementReferenceCapture(2, (__value) => {
                Self = __value;
            }
            );
            __builder.AddMarkupContent(3, "\r\n    ");
            // The progress element receives the scaled integers. It has no minimum and fills
            // value / max, so both are given from Minimum on.
            __builder.OpenElement(4, "progress");
            // With Minimum 0.5, Maximum 2 and Value 1.25 the fields are 50, 200 and 125, so max
            // becomes 150 and value 75, and half the bar is filled.
            __builder.AddAttribute(6, "max", IntMaximum - IntMinimum);
            __builder.AddAttribute(7, "value", IntValue - IntMinimum);
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\r\n");
            __builder.CloseElement();
        }
    }
}
