/*
 * Abstract tab-control base over ItemsControl that declares only SelectionChanged; items,
 * selection and markup are left to subclasses.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout.Blazor;

namespace System.Windows.Controls;

public abstract class TabControl : ItemsControl
{

	#region Events --------------------------------------------------------------------------------

	public abstract event SelectionChangedEventHandler SelectionChanged;

	#endregion ------------------------------------------------------------------------------------

	#region HTML ----------------------------------------------------------------------------------

	/// <summary>
	/// Renders nothing, so each concrete tab control must override this to show its tabs.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
	}

	#endregion ------------------------------------------------------------------------------------
}
