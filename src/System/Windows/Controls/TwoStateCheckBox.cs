/*
 * Provides a check box with only checked and unchecked states: IsChecked is stored as a plain
 * bool, so a null value is turned into false. The value is bound two-way, and each change raises
 * either Checked or Unchecked.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using WpfLayout;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
	public class TwoStateCheckBox : CheckBox
	{
		bool IsCheckedField;

		public Binding<bool> IsCheckedBindingResolved { get; set; } = Binding<bool>.None;

		protected override async Task ParseIsCheckedBinding()
		{
			IsCheckedBindingResolved = await BindingTree.ParsedBinding<bool>( Parent, DataContext, IsCheckedBinding, WriteIsChecked, ReadIsChecked, Binding<bool>.TwoWay, "CheckBox.IsChecked" );
		}

		protected override async Task InitializeIsCheckedBinding()
		{
			await InvokeAsync( () => BindingTree.UpdatePropertyFromSource( IsCheckedBindingResolved ) );
		}

		protected override void InitIsCheckedField( bool? value )
		{
			// A null starting value is stored as unchecked.
			if( IsFirstInit )
				IsCheckedField = value ?? false;
		}

		public override bool? IsChecked
		{ get => IsCheckedField;
		  // A null value never equals a bool, so setting null always enters this branch; it stores
		  // false and still writes the source and raises Unchecked.
		  set { if( IsCheckedField != value )
		        {
					IsCheckedField = value ?? false;

					BindingTree.UpdateSourceFromProperty( IsCheckedBindingResolved );

					NotifyChange();
				}
			}
		}

		public bool ReadIsChecked()
		{ return IsCheckedField; }

		/// <summary>
		/// Events fire only for a new value, matching the three-state variant.
		/// </summary>
		public void WriteIsChecked( bool value )
		{
			if( IsCheckedField != value )
			{
				IsCheckedField = value;

				TaskDispatcher.StateHasChangedAsync( this );

				NotifyChange();
			}
		}

		/// <summary>
		/// Unlike the three-state variant, this never raises Indeterminate.
		/// </summary>
		void NotifyChange()
		{
			if( IsCheckedField )
				NotifyChecked();
			else
				NotifyUnchecked();
		}
	}
}
