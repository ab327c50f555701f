/*
 * Abstract base for list-like controls. Subclasses expose their items as a non-generic ICollection
 * and handle a mouse-down on one item container. The empty render override leaves all markup to
 * them.
 */
using System.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout.Blazor;

namespace System.Windows.Controls;

public abstract class ItemsControl : ControlElement, ICollectionControl
{

	#region Properties ----------------------------------------------------------------------------

	public abstract ICollection Items { get; }

	#endregion ------------------------------------------------------------------------------------

	#region Events --------------------------------------------------------------------------------

	/// <summary>
	/// Receives the browser mouse arguments together with the container that was pressed, so a
	/// subclass can tie the press to one item.
	/// </summary>
	public abstract void OnMouseDown(MouseEventArgs args, IItemContainer itemContainer);

	#endregion ------------------------------------------------------------------------------------

	#region HTML ----------------------------------------------------------------------------------

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
	}

	#endregion ------------------------------------------------------------------------------------
}
