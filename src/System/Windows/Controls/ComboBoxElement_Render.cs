/*
 * Renders the combo box's div with its ChildContent inside a cascading value named "ParentControl"
 * that carries this element, so content rendered in the subtree can reach it. The cascade is
 * always rendered, but the div and its children are rendered only while the element is visible.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using WpfLayout;
using WpfLayout.Blazor;
using static WpfLayout.TaskDispatcher;

namespace System.Windows.Controls
{
	public partial class ComboBoxElement<TItem>
	{
		protected override void BuildRenderTree( RenderTreeBuilder __builder )
		{
			#region Template
			__builder.OpenComponent<CascadingValue<ComboBoxElement<TItem>>>( 0 );
			__builder.AddAttribute( 1, "Value", this );
			__builder.AddAttribute( 2, "Name", "ParentControl" );
			__builder.AddAttribute( 3, "ChildContent", (RenderFragment)( content =>
			{
				content.AddMarkupContent( 4, "\r\n    \r\n" );

				// While hidden, the child content is not rendered, which is why NotifyWhenLoaded
				// accepts an invisible element as loaded.
				if( IsVisible )
				{
					content.AddContent( 5, "    " );
					content.OpenElement( 6, "div" );
					content.AddAttribute( 7, "style", "pointer-events: visible; position: relative; display: grid; justify-items: stretch; align-items: stretch; " + FrameworkStyle );
					// The select inside takes the focus; focusin bubbles up to here, focus does not.
					content.AddAttribute( 14, "onfocusin", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>( this, OnGotFocus ) );
					content.AddElementReferenceCapture( 8, element => Self = element );
					content.AddMarkupContent( 9, "\r\n        " );
					content.AddContent( 10, ChildContent );
					content.AddMarkupContent( 11, "\r\n    " );
					content.CloseElement();
					content.AddMarkupContent( 12, "\r\n" );
				}

				content.AddMarkupContent( 13, "\r\n" );
			} ) );
			__builder.CloseComponent();
			#endregion Template
		}
	}
}
