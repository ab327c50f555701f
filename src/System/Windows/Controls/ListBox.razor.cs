/*
 * Abstract list-box base over ItemsControl. It adds a SelectionChanged event, a read-only current
 * selection and a scroll request. Every member is abstract, and this class renders nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout.Blazor;

namespace System.Windows.Controls;

public abstract class ListBox : ItemsControl
{

	#region Events --------------------------------------------------------------------------------

	public abstract event SelectionChangedEventHandler SelectionChanged;

	#endregion ------------------------------------------------------------------------------------

	#region ICollectionControl --------------------------------------------------------------------

	public abstract object SelectedItem { get; }
	/// <summary>
	/// Kept with SelectedItem under the ICollectionControl region; each subclass decides how to
	/// bring the given item into view.
	/// </summary>
	public abstract void ScrollIntoView(object item);

	#endregion ------------------------------------------------------------------------------------

	#region HTML ----------------------------------------------------------------------------------

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
	}

	#endregion ------------------------------------------------------------------------------------
}
