/*
 * Renders a flex container that stacks its child content vertically by default and cascades itself
 * so children can reach it. On first initialization it resolves the background binding through the
 * binding tree, then pushes the source value into the brush, and only then marks initialization
 * complete. The empty SetIsFirstInitCompleted override keeps any other call from finishing
 * initialization earlier.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
    public class StackPanel : Panel
    {
        [CascadingParameter] 
        public override IFrameworkElementParent? Parent { get; set; }
        [Parameter]
        public Orientation Orientation { get; set; } = Orientation.Vertical;
        public static Orientation DefaultOrientation { get; } = Orientation.Vertical;
        [Parameter]
        public RenderFragment ChildContent { get; set; }                

        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);

            BackgroundBindingResolved = await BindingTree.ParsedBinding<Media.Brush>(Parent, DataContext, BackgroundBinding, WriteBackground, ReadBackground, Binding<Media.Brush>.OneWay, "StackPanel.Background");

            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));

            base.SetIsFirstInitCompleted();
        }

        protected override void SetIsFirstInitCompleted()
        {
        }

        /// <summary>
        /// Only forces a re-render; it changes no state.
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
                // Children are stretched along the cross axis of the flex direction.
                return "display: flex; " +  OrientationString + "justify-items: stretch; align-items: stretch;" + base.RawStyle;
            }
        }

        protected virtual string OrientationString
        {
            get
            {
                // Vertical, the default, maps to column and any other orientation gives row, so
                // Horizontal produces "flex-direction: row; ".
                var orientation = Orientation == DefaultOrientation ? "column" : "row";

                return $"flex-direction: {orientation}; ";
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<StackPanel>>(0);
            builder.AddAttribute(1, nameof(CascadingValue<StackPanel>.Value), this);
            builder.AddAttribute(2, nameof(CascadingValue<StackPanel>.ChildContent), (RenderFragment)(childBuilder =>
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
