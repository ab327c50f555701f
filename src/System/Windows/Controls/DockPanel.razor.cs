using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Windows.Media;
using WpfLayout.Blazor;

namespace System.Windows.Controls;

/// <summary>
/// Cascades itself to its children, so they can find this panel and call AddContent.
/// </summary>
public class DockPanel : Panel
{
	#region Life Cycle ----------------------------------------------------------------------------

	protected override async Task OnFirstInit()
	{
		await FirstInit(Parent);

		BackgroundBindingResolved = await BindingTree.ParsedBinding<Brush>(Parent, DataContext, BackgroundBinding,
			value => WriteBackground(value), () => ReadBackground(), 1, "DockPanel.Background");

		// Applies the initial background from the bound source after the binding is resolved.
		await InvokeAsync(()=>BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));

		// Init completion is marked here only; the empty override below blocks earlier marking by
		// the base.
		base.SetIsFirstInitCompleted();
	}

	protected override void SetIsFirstInitCompleted()
	{
		// Do nothing
	}

	// Add Content

	public void AddContent()
	{
		// Children call this after registering, forcing a re-render so the new child appears.
		StateHasChanged();
	}

	#endregion ------------------------------------------------------------------------------------

	#region Properties ----------------------------------------------------------------------------

	// Type

	protected override string DisplayType => string.Empty;

	#endregion ------------------------------------------------------------------------------------

	#region HTML ----------------------------------------------------------------------------------

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		#region Markup

		__builder.OpenComponent<Microsoft.AspNetCore.Components.CascadingValue<System.Windows.Controls.DockPanel>>(0);
		__builder.AddAttribute(1, "Value", this);
		__builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) => {
			__builder2.AddMarkupContent(3, "\r\n\r\n");

			// Visibility is checked inside the cascade, so children keep the cascading value while
			// hidden.
			if (IsVisible)
			{
				__builder2.AddContent(4, "    ");
				__builder2.OpenElement(5, "div");
				// Laid out as a CSS grid.
				__builder2.AddAttribute(6, "style", "display: grid; justify-items: stretch; align-items: strech; " + FrameworkStyle);
				__builder2.AddElementReferenceCapture(7, __value => {Self = __value;});
				__builder2.AddMarkupContent(8, "\r\n        ");
				__builder2.AddContent(9, ChildContent);
				__builder2.AddMarkupContent(10, "\r\n    ");
				__builder2.CloseElement();
				__builder2.AddMarkupContent(11, "\r\n");
			}

			__builder2.AddMarkupContent(12, "    \r\n");
		}));
		__builder.CloseComponent();

		#endregion
	}

	#endregion ------------------------------------------------------------------------------------

	#region Parameters ----------------------------------------------------------------------------

	// Parameter Parent

	[CascadingParameter]
	public override IFrameworkElementParent Parent { get; set; }

	// Parameter ChildContent

	[Parameter]
	public RenderFragment ChildContent { get; set; }

	// Parameter LastChildFill

	[Parameter]
	public bool LastChildFill { get; set; } = true;

	#endregion ------------------------------------------------------------------------------------
}
