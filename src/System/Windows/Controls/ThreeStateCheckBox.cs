using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using WpfLayout;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
	public class ThreeStateCheckBox : CheckBox
	{
		bool? IsCheckedField;

		public Binding<bool?> IsCheckedBindingResolved { get; set; } = Binding<bool?>.None;

		/// <summary>
		/// Both bindings use the label "CheckBox.IsChecked" and accept null for indeterminate.
		/// </summary>
		protected override async Task ParseIsCheckedBinding()
		{
			IsCheckedBindingResolved = await BindingTree.ParsedBinding<bool?>( Parent, DataContext, IsCheckedBinding, WriteIsChecked, ReadIsChecked, Binding<bool?>.TwoWay, "CheckBox.IsChecked" );
		}

		protected override async Task InitializeIsCheckedBinding()
		{
			await InvokeAsync( () => BindingTree.UpdatePropertyFromSource( IsCheckedBindingResolved ) );
		}

		/// <summary>
		/// A null state shows indeterminate, which only a script can set on the rendered box; any
		/// other state clears it.
		/// </summary>
		protected override async Task OnAfterRenderAsync( bool firstRender )
		{
			await base.OnAfterRenderAsync( firstRender );

			await SetIndeterminate( IsCheckedField is null );
		}

		protected override void InitIsCheckedField( bool? value )
		{
			if( IsFirstInit )
				IsCheckedField = value;
		}

		public override bool? IsChecked
		{ get => IsCheckedField;
		  set { if( IsCheckedField != value )
		        {
					IsCheckedField = value;

					// Source is updated before events fire so handlers reading the bound data see
					// the new state.
					BindingTree.UpdateSourceFromProperty( IsCheckedBindingResolved );

					NotifyChange();
				}
			}
		}

		public bool? ReadIsChecked()
		{ return IsCheckedField; }

		/// <summary>
		/// Events fire only for a new value, so the echo of a user's click raises nothing more.
		/// </summary>
		public void WriteIsChecked( bool? value )
		{
			if( IsCheckedField != value )
			{
				IsCheckedField = value;

				TaskDispatcher.StateHasChangedAsync( this );

				NotifyChange();
			}
		}

		void NotifyChange()
		{
			if( IsCheckedField.HasValue )
			{
				if( IsCheckedField.Value )
					NotifyChecked();
				else
					NotifyUnchecked();
			}
			else
				NotifyIndeterminate();
		}
	}
}
