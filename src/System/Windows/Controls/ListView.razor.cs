/*
 * Abstract list view built on ListBox that adds a single hook for registering grid columns.
 */
using Microsoft.AspNetCore.Components.Rendering;
namespace System.Windows.Controls;

public abstract class ListView : ListBox
{
	#region ICollectionControl --------------------------------------------------------------------

	/// <summary>
	/// Receives one column per call; subclasses keep the columns and render them as they choose.
	/// </summary>
	public abstract void AddGridColumn(GridViewColumn gridViewColumn);

	#endregion ------------------------------------------------------------------------------------

	#region HTML ----------------------------------------------------------------------------------

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
	}

	#endregion ------------------------------------------------------------------------------------
}
