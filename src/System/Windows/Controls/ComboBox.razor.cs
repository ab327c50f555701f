/*
 * Abstract combo-box base over ItemsControl. It adds only an abstract SelectionChanged event and
 * leaves item storage, selection and mouse handling to subclasses.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout.Blazor;

namespace System.Windows.Controls;

public abstract class ComboBox : ItemsControl
{

	#region Life Cycle ----------------------------------------------------------------------------

	protected ComboBox()
	{
	}

	#endregion ------------------------------------------------------------------------------------

	#region Events --------------------------------------------------------------------------------

	public abstract event SelectionChangedEventHandler SelectionChanged;

	#endregion ------------------------------------------------------------------------------------

	#region HTML ----------------------------------------------------------------------------------

	/// <summary>
	/// Empty, so this class renders no markup of its own; a concrete subclass has to override it to
	/// show anything.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
	}

	#endregion ------------------------------------------------------------------------------------
}
