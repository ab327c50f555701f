/*
 * Draws a 1-pixel line as an empty div whose background comes from a brush. Markup seeds the brush
 * during first initialization, and a one-way binding can replace it later. Orientation picks the
 * thin axis: Vertical fixes the width at 1px and centers horizontally, and Horizontal fixes the
 * height and centers vertically. The other axis keeps the base size and stretches by default.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Separator
        : FrameworkElement
    {
        //-----
        // Markup
        //-----
        [CascadingParameter]
        public override WpfLayout.Blazor.IFrameworkElementParent Parent { get; set; }

        [Parameter]
        public WpfLayout.Blazor.Orientation Orientation { get; set; }

        /// <summary>
        /// Parsed by SolidColorBrush.FromString and, like BackgroundFallbackValue, taken only while
        /// IsFirstInit is true; the last setter to run wins.
        /// </summary>
        [Parameter]
        public string BackgroundColor { set { InitBackgroundField(SolidColorBrush.FromString(value)); } }

        [Parameter]
        public Brush BackgroundFallbackValue { set { InitBackgroundField(value); } }

        [Parameter]
        public string BackgroundBinding { get; set; } = string.Empty;
        // Markup

        //-----
        // Code
        //-----
        private Brush BackgroundField = WpfLayout.Blazor.ControlTools.DefaultDarkGray;
        public WpfLayout.Blazor.Binding<Brush> BackgroundBindingResolved { get; set; } = WpfLayout.Blazor.Binding<Brush>.None;

        // OnFirstInit
        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);

            // Bindings
            BackgroundBindingResolved = await WpfLayout.Blazor.BindingTree.ParsedBinding(Parent, DataContext, BackgroundBinding, WriteBackground, ReadBackground, WpfLayout.Blazor.Binding<Brush>.OneWay, "Separator.Background");

            // Update from bindings or fallback values
            await InvokeAsync(() => { WpfLayout.Blazor.BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved); });

            // Last statement
            base.SetIsFirstInitCompleted();
        }
        /// <summary>
        /// Left empty, so first initialization is marked complete only by the explicit base call at
        /// the end of OnFirstInit, after the binding has been applied.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
        }

        // Background
        private void InitBackgroundField(Brush value) { if (IsFirstInit) { BackgroundField = value; } } // !!! Binding
        public Brush Background
        {
            get { return BackgroundField; }
        }
        public Brush ReadBackground() { return BackgroundField; }
        /// <summary>
        /// Called by the binding when the source changes. It stores the brush and schedules a
        /// re-render, which rebuilds the background-color declaration from the new value.
        /// </summary>
        public void WriteBackground(Brush value) // !!! Binding
        {
            if (BackgroundField != value)
            {
                BackgroundField = value;
                WpfLayout.TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // Style
        protected override string DisplayType { get { return string.Empty; } }
        public override string RawStyle { get { return BackgroundString + base.RawStyle; } }
        /// <summary>
        /// A brush equal to Brushes.Transparent yields no declaration, leaving the div uncolored.
        /// Any other brush is written through its string form.
        /// </summary>
        protected virtual string BackgroundString { get { return ((Background == Brushes.Transparent) ? string.Empty : $"background-color: {Background}; "); } }

        // Dimensions
        protected override string WidthString { get { return ((Orientation == WpfLayout.Blazor.Orientation.Vertical) ? "width: 1px; " : base.WidthString); } }
        protected override string HeightString { get { return ((Orientation == WpfLayout.Blazor.Orientation.Horizontal) ? "height: 1px; " : base.HeightString); } }
        /// <summary>
        /// A Vertical line centers left-right and a Horizontal one centers top-bottom; on its long
        /// axis each stretches by default.
        /// </summary>
        protected override WpfLayout.Blazor.HorizontalAlignment DefaultHorizontalAlignment { get { return ((Orientation == WpfLayout.Blazor.Orientation.Vertical) ? WpfLayout.Blazor.HorizontalAlignment.Center : WpfLayout.Blazor.HorizontalAlignment.Stretch); } }
        protected override WpfLayout.Blazor.VerticalAlignment DefaultVerticalAlignment { get { return ((Orientation == WpfLayout.Blazor.Orientation.Horizontal) ? WpfLayout.Blazor.VerticalAlignment.Center : WpfLayout.Blazor.VerticalAlignment.Stretch); } }

        // Render
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The div has no children; the line is drawn only by its style.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", FrameworkStyle);
            builder.AddElementReferenceCapture(2, reference => { Self = reference; });
            builder.CloseElement();
        }
        // Code

    }
}
