/*
 * Registers itself under Key as a resource of the cascading Resources parent when it is
 * initialized. It renders nothing and only carries the content binding and template key as
 * strings.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout.Blazor;

namespace System.Windows.Controls;

public class ToolTip: ComponentBase, IResource
{
	#region Life Cycle ----------------------------------------------------------------------------

	protected override void OnInitialized()
	{
		// Registration happens before base.OnInitialized runs, so the entry exists from the first
		// initialization onward.
		ResourceTree.AddResource(Parent, Key, this);

		base.OnInitialized();
	}

	#endregion ------------------------------------------------------------------------------------

	#region HTML ----------------------------------------------------------------------------------

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
	}

	#endregion ------------------------------------------------------------------------------------

	#region Properties ----------------------------------------------------------------------------

	/// <summary>
	/// Comes from the cascade and is passed to AddResource as it is; outside a Resources ancestor,
	/// Blazor leaves it null.
	/// </summary>
	[CascadingParameter]
	public WpfLayout.Blazor.Resources Parent { get; set; }

	[Parameter]
	public string Key { get; set; } = string.Empty;

	[Parameter]
	public string ContentBinding { get; set; } = string.Empty;

	[Parameter]
	public string ContentTemplateKey { get; set; } = string.Empty;

	#endregion ------------------------------------------------------------------------------------
}
