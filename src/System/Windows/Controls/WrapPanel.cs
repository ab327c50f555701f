/*
 * Renders a wrapping flex container that lays children out in rows by default and lets them wrap
 * onto new lines, and cascades itself to its content. Its first initialization follows the same
 * order as the other panels: resolve the background binding, apply the source value, then mark
 * initialization complete. The empty override blocks any earlier completion.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
    public class WrapPanel : Panel
    {
        [CascadingParameter] 
        public override IFrameworkElementParent? Parent { get; set; }
        [Parameter]
        public Orientation Orientation { get; set; } = Orientation.Horizontal;
        public static Orientation DefaultOrientation { get; } = Orientation.Horizontal;
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);

            BackgroundBindingResolved = await BindingTree.ParsedBinding<Media.Brush>(Parent, DataContext, BackgroundBinding, WriteBackground, ReadBackground, Binding<Media.Brush>.OneWay, "WrapPanel.Background");

            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));

            base.SetIsFirstInitCompleted();
        }

        protected override void SetIsFirstInitCompleted()
        {
        }

        /// <summary>
        /// Re-renders only; no state changes.
        /// </summary>
        public void AddElement()
        {
            StateHasChanged();
        }

        protected override string DisplayType => string.Empty;

        public override string RawStyle
        {
            get
            {
                // Wrapping plus stretch alignment make the items in each line fill that line's
                // cross size.
                return "display: flex; " + OrientationString + " flex-wrap: wrap; justify-items: stretch; align-items: stretch;" + base.RawStyle;
            }
        }

        protected virtual string OrientationString
        {
            get
            {
                // Horizontal, the default, maps to row so items flow along rows and wrap onto new
                // lines, while Vertical gives column.
                var orientation = Orientation == DefaultOrientation ? "row" : "column";

                return $"flex-direction: {orientation}; ";
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<WrapPanel>>(0);
            builder.AddAttribute(1, nameof(CascadingValue<WrapPanel>.Value), this);
            builder.AddAttribute(2, nameof(CascadingValue<WrapPanel>.ChildContent), (RenderFragment)(childBuilder =>
            {
                // While not visible, neither the div nor the child content is rendered.
                if (IsVisible)
                {
                    childBuilder.OpenElement(3, "div");
                    childBuilder.AddAttribute(4, "style", FrameworkStyle);
                    childBuilder.AddElementReferenceCapture(5, reference => Self = reference);
                    childBuilder.AddContent(6, ChildContent);
                    childBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
    }
}
