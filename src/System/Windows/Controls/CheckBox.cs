/*
 * Provides the shared base for a Blazor check box modelled on the WPF control. Subclasses own the
 * IsChecked storage and its binding through the abstract members, while this part parses a one-way
 * Foreground binding, builds the font styles and exposes the GotFocus, Checked, Unchecked and
 * Indeterminate events. OnFirstInit parses both bindings, pulls their first source values, then
 * attaches the handlers named by the event parameters, and only then marks first initialisation as
 * completed.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout;
using WpfLayout.Blazor;
using static WpfLayout.Blazor.ControlTools;

namespace System.Windows.Controls
{
	public abstract partial class CheckBox : ControlElement
	{
		/// <summary>
		/// Called in OnFirstInit before the Foreground binding is parsed; the subclasses resolve
		/// IsCheckedBinding here and keep the result for InitializeIsCheckedBinding.
		/// </summary>
		protected abstract Task ParseIsCheckedBinding();
		protected abstract Task InitializeIsCheckedBinding();
		/// <summary>
		/// Both IsChecked parameters end here; the subclasses store the value only while
		/// IsFirstInit holds.
		/// </summary>
		protected abstract void InitIsCheckedField( bool? value );
		public abstract bool? IsChecked { get; set; }

		/// <summary>
		/// Set once in OnFirstInit and rendered as both the input's id and the label's for
		/// attribute, so a click on the text toggles the box.
		/// </summary>
		public string CheckBoxId { get; private set; } = string.Empty;

		public Binding<Media.Brush> ForegroundBindingResolved { get; set; } = Binding<Media.Brush>.None;

		/// <summary>
		/// Stays black unless a ForegroundColor or ForegroundFallbackValue parameter, or the
		/// binding, supplies another brush.
		/// </summary>
		Media.Brush ForegroundField = Media.Brushes.Black;

		#region Attribute
		[CascadingParameter]
		public override IFrameworkElementParent Parent
		{ get; set; }

		/// <summary>
		/// IsCheckedInit and IsCheckedFallbackValue write the same field through
		/// InitIsCheckedField, so they are two ways to give one starting value.
		/// </summary>
		[Parameter]
		public bool IsCheckedInit
		{ set => InitIsCheckedField( value ); }

		[Parameter]
		public bool IsCheckedFallbackValue
		{ set => InitIsCheckedField( value ); }

		[Parameter]
		public string IsCheckedBinding {get; set; } = string.Empty;

		[Parameter]
		public string Text { get; set; } = string.Empty;

		[Parameter]
		public int FontSize
		{ get; set; }

		[Parameter]
		public string FontFamily { get; set; } = string.Empty;

		[Parameter]
		public string FontStyle { get; set; } = string.Empty;

		[Parameter]
		public string FontWeight { get; set; } = string.Empty;

		/// <summary>
		/// The colour string is parsed into a solid brush and then stored by the same first-init
		/// path as ForegroundFallbackValue.
		/// </summary>
		[Parameter]
		public string ForegroundColor
		{ set => InitForegroundField( Media.SolidColorBrush.FromString( value ) ); }

		[Parameter]
		public Media.Brush? ForegroundFallbackValue
		{ set => InitForegroundField( value ); }

		[Parameter]
		public string ForegroundBinding {get; set; } = string.Empty;
  
		[Parameter]
		public string GotFocusEvent {get; set; } = string.Empty;
		[Parameter]
		public string CheckedEvent {get; set; } = string.Empty;
		[Parameter]
		public string UncheckedEvent {get; set; } = string.Empty;
		[Parameter]
		public string IndeterminateEvent {get; set; } = string.Empty;
		#endregion Attribute

		#region Pointer
		protected override async Task OnFirstInit()
		{
			await FirstInit( Parent );

			CheckBoxId = ControlTools.CreateCheckBoxId();

			await ParseIsCheckedBinding();
			ForegroundBindingResolved = await BindingTree.ParsedBinding<Media.Brush>( Parent, DataContext, ForegroundBinding, WriteForeground, ReadForeground, Binding<Media.Brush>.OneWay, "CheckBox.Foreground" );

			await InitializeIsCheckedBinding();

			await InvokeAsync( () => BindingTree.UpdatePropertyFromSource( ForegroundBindingResolved ) );

			// Handlers are attached only after the first source values were pulled, so those
			// initial writes do not reach the handlers named by these parameters.
			GotFocus      += EventTools.ResolveHandler<RoutedEventHandler>( this, GotFocusEvent );
			Checked       += EventTools.ResolveHandler<RoutedEventHandler>( this, CheckedEvent );
			Unchecked     += EventTools.ResolveHandler<RoutedEventHandler>( this, UncheckedEvent );
			Indeterminate += EventTools.ResolveHandler<RoutedEventHandler>( this, IndeterminateEvent );

			// Calls the base directly because this class overrides SetIsFirstInitCompleted with an
			// empty body.
			base.SetIsFirstInitCompleted();
		}

		protected override void SetIsFirstInitCompleted()
		{ /* do not use; SetIsFirstInitCompleted is specified without a body */ }

		/// <summary>
		/// Ignores the value once IsFirstInit no longer holds, so parameter values set on later
		/// renders cannot replace a bound brush.
		/// </summary>
		void InitForegroundField( Media.Brush? value )
		{
			if( IsFirstInit )
				ForegroundField = value;
		}

		public Media.Brush Foreground
		{ get => ForegroundField; }

		public Media.Brush ReadForeground()
		{ return ForegroundField; }

		/// <summary>
		/// Write target of the one-way Foreground binding; it asks for a re-render only when the
		/// brush actually differs.
		/// </summary>
		public void WriteForeground( Media.Brush value )
		{
			if( ForegroundField != value )
			{
				ForegroundField = value;
				TaskDispatcher.StateHasChangedAsync( this );
			}
		}
		#endregion Pointer

		#region Presentation
		protected override string DisplayType
		{ get => "inline"; }

		/// <summary>
		/// Font declarations are placed before the base style string.
		/// </summary>
		public override string RawStyle
		{ get => $"{FontFamilyString}{FontStyleString}{FontWeightString}{FontSizeString}{base.RawStyle}"; }

		protected virtual string FontFamilyString
		{ get => ControlTools.FontFamilyString( FontFamily ); }

		protected virtual string FontStyleString
		{ get => ControlTools.FontStyleString( FontStyle ); }

		protected virtual string FontWeightString
		{ get => ControlTools.FontWeightString( FontWeight ); }

		protected virtual string FontSizeString
		{ get => ControlTools.FontSizeString( FontSize ); }

		/// <summary>
		/// Wired to the input's onfocus in the render part and turned into the routed GotFocus
		/// event.
		/// </summary>
		protected void OnGotFocus( FocusEventArgs args )
		{ NotifyGotFocus(); }

		protected void NotifyGotFocus()
		{ GotFocus?.Invoke( this, new RoutedEventArgs( this ) ); }
		public event RoutedEventHandler? GotFocus;

		protected void NotifyChecked()
		{ Checked?.Invoke( this, new RoutedEventArgs( this ) ); }
		public event RoutedEventHandler? Checked;

		protected void NotifyUnchecked()
		{ Unchecked?.Invoke( this, new RoutedEventArgs( this ) ); }
		public event RoutedEventHandler? Unchecked;

		protected void NotifyIndeterminate()
		{ Indeterminate?.Invoke( this, new RoutedEventArgs( this ) ); }
		public event RoutedEventHandler? Indeterminate;
		#endregion Presentation
	}
}
