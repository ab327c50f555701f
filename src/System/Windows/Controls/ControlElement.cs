/*
 * Abstract base between FrameworkElement and the controls. Its empty render emits nothing, so
 * subclasses supply their own markup.
 */
using Microsoft.AspNetCore.Components.Rendering;
namespace System.Windows.Controls;

public abstract class ControlElement : FrameworkElement
{
	#region HTML ----------------------------------------------------------------------------------

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
	}

	#endregion ------------------------------------------------------------------------------------
}
