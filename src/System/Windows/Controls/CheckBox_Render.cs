/*
 * Renders the check box as a div that holds a native checkbox input and its label, and renders
 * nothing while IsVisible is false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout;
using WpfLayout.Blazor;
using static WpfLayout.TaskDispatcher;

namespace System.Windows.Controls
{
	public partial class CheckBox
	{
		protected override void BuildRenderTree( RenderTreeBuilder __builder )
		{
			#region Template
			if( IsVisible )
			{
				__builder.AddContent( 0, "    " );
				__builder.OpenElement( 1, "div" );
				// nowrap keeps the box and its text on one line; FrameworkStyle is appended to
				// carry the layout styles.
				__builder.AddAttribute( 2, "style", "white-space: nowrap; pointer-events: visible; " + FrameworkStyle );
				__builder.AddElementReferenceCapture( 3, element => Self = element );
				__builder.AddMarkupContent( 4, "\r\n        " );

				__builder.OpenElement( 5, "input" );
				__builder.AddAttribute( 6, "type", "checkbox" );
				__builder.AddAttribute( 7, "id", CheckBoxId );
				__builder.AddAttribute( 8, "onfocus", EventCallback.Factory.Create<FocusEventArgs>( this, OnGotFocus ) );
				__builder.AddAttribute( 9, "disabled", IsDisabled );
				__builder.AddAttribute( 10, "checked", BindConverter.FormatValue( IsChecked ) );
				// The binder converts the browser value to bool? and assigns IsChecked, whose
				// subclass setter writes the bound source and raises the matching event.
				__builder.AddAttribute( 11, "onchange", EventCallback.Factory.CreateBinder( this, ( bool? checkedValue ) => IsChecked = checkedValue, IsChecked ) );
				// Marks checked as the attribute the browser changes by itself, so the renderer
				// keeps its copy in step with the live element.
				__builder.SetUpdatesAttributeName( "checked" );
				__builder.CloseElement();
				__builder.AddMarkupContent( 12, "\r\n        " );

				__builder.OpenElement( 13, "label" );
				// Matches the input's id, which makes the label text a click target for the box.
				__builder.AddAttribute( 14, "for", CheckBoxId );
				__builder.AddAttribute( 15, "style", "vertical-align: middle;" );
				__builder.AddContent( 16, Text );
				__builder.CloseElement();
				__builder.AddMarkupContent( 17, "\r\n    " );

				__builder.CloseElement();
				__builder.AddMarkupContent( 18, "\r\n" );
			}
			#endregion Template
		}
	}
}
