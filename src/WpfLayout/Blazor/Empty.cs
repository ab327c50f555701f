/*
 * Renders an empty div whose inline style can carry a background color. That color comes either
 * from a one-way binding resolved during first initialization or from the BackgroundColor and
 * BackgroundFallbackValue parameters, which are honored only during first initialization. The
 * binding reads and writes the background through ReadBackground and WriteBackground, and a write
 * that changes the value queues a re-render.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace WpfLayout.Blazor
{
    public class Empty : FrameworkElement
    {
        /// <summary>
        /// Order matters: completion is signalled through the base call only after the binding has
        /// been parsed and its source value applied through InvokeAsync.
        /// </summary>
        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);
            
            {
                BackgroundBindingResolved =
                    await BindingTree.ParsedBinding( Parent, DataContext, BackgroundBinding,
                                                    WriteBackground, ReadBackground, Binding<Brush?>.OneWay, "Empty.Background"
                                                  );
                await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));
            }

            base.SetIsFirstInitCompleted();
        }
        
        /// <summary>
        /// Left empty, so a virtual call to SetIsFirstInitCompleted made elsewhere has no effect;
        /// the explicit base call at the end of OnFirstInit is what marks completion.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
            // Intentionally do not invoke the base implementation
        }
        
        private void InitBackgroundField(Brush? value)
        {
            // Both background parameter setters route here, so they are ignored once first
            // initialization is over; after that only WriteBackground changes the field.
            if (IsFirstInit == false)
            {
                return;
            }
            BackgroundField = value;
        }

        public Brush? Background => BackgroundField;

        private Brush? BackgroundField = Brushes.Transparent;
        [Parameter] public string BackgroundBinding { get; set; } = string.Empty;
        
        public Binding<Brush?> BackgroundBindingResolved { get; set; } = Binding<Brush?>.None;
        
        public Brush? ReadBackground()
        {
            return BackgroundField;
        }

        public void WriteBackground(Brush? value)
        {
            // Writing a value equal to the current one does not schedule a re-render.
            if (BackgroundField != value)
            {
                BackgroundField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }
        
        protected override string DisplayType => string.Empty;
        public override string RawStyle => BackgroundString + base.RawStyle;
        
        protected virtual string BackgroundString
        {
            get
            {
                // The default transparent brush adds nothing to the style, so no background-color
                // declaration is emitted for it.
                if (Background == Brushes.Transparent)
                {
                    return string.Empty;
                }
                return $"background-color: {Background}; ";
            }
        }
        
        protected override string OpacityString
        {
            get
            {
                // The opacity string chosen depends on whether a background-color declaration was
                // emitted.
                if (Background == Brushes.Transparent)
                {
                  return base.OpacityString;
                }
                return OpacityStringWithoutBackground;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", FrameworkStyle);
            // Self receives the rendered div's element reference when Blazor captures it.
            builder.AddElementReferenceCapture(2, reference => Self = reference);
            builder.CloseElement();
        }

        [CascadingParameter] public override IFrameworkElementParent? Parent { get; set; }
        [Parameter] public string BackgroundColor { set => InitBackgroundField(SolidColorBrush.FromString(value)); }
        [Parameter] public Brush? BackgroundFallbackValue { set => InitBackgroundField(value); }
    }
}
