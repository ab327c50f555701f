/*
 * Drives a Blazor combo box whose items come from a one-way ItemsSource binding or from a
 * semicolon-separated ItemsSourceInit string. It also binds SelectedIndex two-way and Background
 * and Foreground one-way. Each new source is mirrored into an ItemContainerGenerator; when the
 * source raises collection-change notifications, later adds, removes, replaces and resets are
 * mirrored incrementally as well. User selection goes through the SelectedIndex setter, which
 * writes the source and raises SelectionChanged, while source writes arrive through
 * WriteSelectedIndex. The loaded notification is held back until the element has rendered and its
 * child content has reported in, or the element is invisible.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout;
using static WpfLayout.Blazor.ControlTools;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
	public partial class ComboBoxElement<TItem> : ComboBox, ICollectionControl, ILayoutSource
    where TItem : class
	{
		/// <summary>
		/// Set once the element has rendered; one of the conditions NotifyWhenLoaded waits for.
		/// </summary>
		public bool IsRendered;
		public bool IsLoaded;

		public string ComboBoxId { get; private set; } = string.Empty;

		public Binding<Collections.ICollection> ItemsSourceBindingResolved { get; set; } = Binding<Collections.ICollection>.None;

		Collections.ICollection? ItemsSourceField;

		public Binding<int> SelectedIndexBindingResolved { get; set; } = Binding<int>.None;

		/// <summary>
		/// Minus one means no item is selected until a parameter or the binding supplies an index.
		/// </summary>
		int SelectedIndexField = -1;

		public Binding<Media.Brush> BackgroundBindingResolved { get; set; } = Binding<Media.Brush>.None;

		Media.Brush BackgroundField = Media.Brushes.Transparent;

		public Binding<Media.Brush> ForegroundBindingResolved { get; set; } = Binding<Media.Brush>.None;

		Media.Brush ForegroundField = Media.Brushes.Black;

		#region Attribute
		[CascadingParameter]
		public override IFrameworkElementParent? Parent
		{ get; set; }

		[Parameter]
		public string ItemsSourceInit
		{ get; set; } = string.Empty;

		[Parameter]
		public string ItemsSourceBinding
		{ get; set; } = string.Empty;

		[Parameter]
		public int SelectedIndexInit
		{ set => InitSelectedIndexField( value ); }

		[Parameter]
		public int SelectedIndexFallbackValue
		{ set => InitSelectedIndexField( value ); }

		[Parameter]
		public string SelectedIndexBinding
		{ get; set; } = string.Empty;

		[Parameter]
		public string ItemTemplateKey
		{ get; set; } = string.Empty;

		[Parameter]
		public string ItemTemplateSelectorKey
		{ get; set; } = string.Empty;

		[Parameter]
		public string CollectionType
		{ get; set; } = string.Empty;

		[Parameter]
		public string BackgroundColor
		{ set => InitBackgroundField( Media.SolidColorBrush.FromString( value ) ); }

		[Parameter]
		public Media.Brush? BackgroundFallbackValue
		{ set => InitBackgroundField( value ); }

		[Parameter]
		public string BackgroundBinding {get; set; } = string.Empty;

		[Parameter]
		public int FontSize
		{ get; set; }

		[Parameter]
		public string FontFamily {get; set; } = string.Empty;

		[Parameter]
		public string FontStyle {get; set; } = string.Empty;

		[Parameter]
		public string FontWeight {get; set; } = string.Empty;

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
		public string SelectionChangedEvent {get; set; } = string.Empty;

		[Parameter]
		public RenderFragment? ChildContent {get; set; }
		#endregion Attribute

		#region Pointer
		/// <summary>
		/// The generator is created here, before any parameter or binding can write items into it.
		/// </summary>
		public ComboBoxElement()
		{ ItemContainerGenerator = new ItemContainerGenerator<TItem>( this ); }

		protected override async Task OnFirstInit()
		{
			await FirstInit( Parent );

			ComboBoxId = CreateComboBoxId();

			// ItemsSource binds one-way and SelectedIndex two-way, so only the selection is
			// written back to the source.
			ItemsSourceBindingResolved = await BindingTree.ParsedBinding<Collections.ICollection>( Parent, DataContext, ItemsSourceBinding, WriteItemsSource, ReadItemsSource, Binding<Collections.ICollection>.OneWay, "ComboBox.ItemsSource" );
			SelectedIndexBindingResolved    = await BindingTree.ParsedBinding<int>              ( Parent, DataContext, SelectedIndexBinding   , WriteSelectedIndex   , ReadSelectedIndex   , Binding<int>.TwoWay, "ComboBox.SelectedIndex" );
			BackgroundBindingResolved       = await BindingTree.ParsedBinding<Media.Brush>      ( Parent, DataContext, BackgroundBinding      , WriteBackground      , ReadBackground      , Binding<Media.Brush>.OneWay, "ComboBox.Background" );
			ForegroundBindingResolved       = await BindingTree.ParsedBinding<Media.Brush>      ( Parent, DataContext, ForegroundBinding      , WriteForeground      , ReadForeground      , Binding<Media.Brush>.OneWay, "ComboBox.Foreground" );

			// A binding takes precedence; the ItemsSourceInit string is only read when no
			// ItemsSource binding was given.
			if( ItemsSourceBindingResolved != Binding<Collections.ICollection>.None )
				await InvokeAsync( () => BindingTree.UpdatePropertyFromSource( ItemsSourceBindingResolved ) );
			else if( ItemsSourceInit.Length > 0 )
			{
				var ComboBoxItems = new Collections.Generic.List<string>();
				// Each entry is trimmed and empty entries are kept, so "Red; Green ;;Blue" yields
				// "Red", "Green", "" and "Blue".
				var entries = ItemsSourceInit.Split( ';' );
				for( var x=0; x<entries.Length; x++ )
					ComboBoxItems.Add( entries[x].Trim() );

				await InvokeAsync( () => WriteItemsSource( ComboBoxItems ) );
			}
			// The selection is pulled after the items have been loaded, so the index refers to
			// items that already exist.
			await InvokeAsync( () => BindingTree.UpdatePropertyFromSource( SelectedIndexBindingResolved ) );
			await InvokeAsync( () => BindingTree.UpdatePropertyFromSource( BackgroundBindingResolved ) );
			await InvokeAsync( () => BindingTree.UpdatePropertyFromSource( ForegroundBindingResolved ) );

			// Handlers are attached after the first values were pulled, so those writes do not
			// reach the handlers named by these parameters.
			GotFocus += EventTools.ResolveHandler<RoutedEventHandler>( this, GotFocusEvent );
			SelectionChanged += EventTools.ResolveHandler<SelectionChangedEventHandler>( this, SelectionChangedEvent );

			// Calls the base directly because this class overrides SetIsFirstInitCompleted with an
			// empty body.
			base.SetIsFirstInitCompleted();
		}

		protected override void SetIsFirstInitCompleted()
		{ /* do not use; SetIsFirstInitCompleted is specified without a body */ }

		protected override void NotifyThisElementLoaded()
		{
			IsRendered = true;

			NotifyWhenLoaded();
		}

		/// <summary>
		/// Raises the base loaded notification at most once, guarded by IsLoaded. It needs
		/// IsRendered plus either a loaded child or an invisible element; an invisible element
		/// renders no ChildContent, so no child would ever report.
		/// </summary>
		void NotifyWhenLoaded()
		{
			if( !IsLoaded )
			{
				if( IsRendered )
					if( IsChildLoaded || !IsVisible )
					{
						IsLoaded = true;

						base.NotifyThisElementLoaded();
					}
			}
		}

		public ItemContainerGenerator<TItem> ItemContainerGenerator { get; }

		public override Collections.ICollection? Items
		{ get => ReadItemsSource(); }

		/// <summary>
		/// Joins a string item collection with semicolons, the reverse of the ItemsSourceInit
		/// split. For example, "a" and "b" give "a;b"; a source that is not an
		/// ICollection&lt;string&gt; gives an empty string.
		/// </summary>
		public string ItemsSource
		{
			get
			{
				if( ItemsSourceField is Collections.Generic.ICollection<string> ComboBoxItems )
				{
					string? cbxList = string.Empty;

					foreach( var ComboBoxItem in ComboBoxItems )
					{
						if( cbxList.Length > 0 )
							cbxList += ";";

						cbxList += ComboBoxItem;
					}

					return cbxList;
				}

				return string.Empty;
			}
		}

		public Collections.ICollection? ReadItemsSource()
		{ return ItemsSourceField; }

		/// <summary>
		/// Does nothing when the same collection is passed again. Otherwise it moves the change
		/// subscription from the old source to the new one and rebuilds the generator from index 0.
		/// A null or empty source only triggers a re-render.
		/// </summary>
		public void WriteItemsSource( Collections.ICollection? value )
		{
			if( ItemsSourceField != value )
			{
				if( ItemsSourceField is Collections.Specialized.INotifyCollectionChanged oldCollection )
					oldCollection.CollectionChanged -= OnCollectionChanged;

				ItemsSourceField = value;

				if( ItemsSourceField is Collections.Specialized.INotifyCollectionChanged newCollection )
					newCollection.CollectionChanged += OnCollectionChanged;

				ItemContainerGenerator.Clear();

				if( ItemsSourceField?.Count > 0 )
					OnCollectionAdd( 0, ItemsSourceField );
				else
					TaskDispatcher.StateHasChangedAsync( this );
			}
		}

		/// <summary>
		/// Each action is mirrored at the index the event reports. Move throws
		/// NotSupportedException, and an Add, Remove or Replace without its item list throws
		/// ArgumentException.
		/// </summary>
		void OnCollectionChanged( object? sender, Collections.Specialized.NotifyCollectionChangedEventArgs e )
		{
			switch( e.Action )
			{
				case Collections.Specialized.NotifyCollectionChangedAction.Add:
					var newItems = e.NewItems ?? throw new ArgumentException( "NewItems" );
					OnCollectionAdd( e.NewStartingIndex, newItems );
					break;
				case Collections.Specialized.NotifyCollectionChangedAction.Remove:
					var oldItems = e.OldItems ?? throw new ArgumentException( "OldItems" );
					OnCollectionRemove( e.OldStartingIndex, oldItems );
					break;
				case Collections.Specialized.NotifyCollectionChangedAction.Replace:
					oldItems = e.OldItems ?? throw new ArgumentException( "OldItems" );
					newItems = e.NewItems ?? throw new ArgumentException( "NewItems" );
					// Only the new items are passed on, and they are placed from the new starting
					// index.
					OnCollectionReplace( e.NewStartingIndex, oldItems, newItems );
					break;
				case Collections.Specialized.NotifyCollectionChangedAction.Move:
					throw new NotSupportedException( "Move action not supported" );
				case Collections.Specialized.NotifyCollectionChangedAction.Reset:
					OnCollectionReset();
					break;
				default:
					throw new ArgumentException( "Action" );
			}
		}

		void OnCollectionAdd( int startingIndex, Collections.ICollection collection )
		{
			if( collection.Count > 0 )
			{
				ItemContainerGenerator.InsertRange( startingIndex, collection );

				TaskDispatcher.StateHasChangedAsync( this );
			}
		}

		void OnCollectionRemove( int startingIndex, Collections.ICollection collection )
		{
			if( collection.Count > 0 )
			{
				ItemContainerGenerator.RemoveRange( startingIndex, collection );

				TaskDispatcher.StateHasChangedAsync( this );
			}
		}

		void OnCollectionReplace( int startingIndex, Collections.ICollection oldCollection, Collections.ICollection newCollection )
		{
			if( (oldCollection.Count > 0) && (newCollection.Count > 0) )
			{
				ItemContainerGenerator.ReplaceRange( startingIndex, newCollection );

				TaskDispatcher.StateHasChangedAsync( this );
			}
		}

		/// <summary>
		/// An empty generator is left alone; otherwise the generator is rebuilt from the current
		/// source.
		/// </summary>
		void OnCollectionReset()
		{
			if( !ItemContainerGenerator.IsEmpty )
			{
				ItemContainerGenerator.Clear();
				// A reset source may still hold items, e.g. after a sort, so they are read again.
				ItemContainerGenerator.InsertRange( 0, ItemsSourceField! );

				TaskDispatcher.StateHasChangedAsync( this );
			}
		}

		/// <summary>
		/// A source that outlives this control must not keep it alive or keep calling it.
		/// </summary>
		public override void Dispose()
		{
			if( ItemsSourceField is Collections.Specialized.INotifyCollectionChanged collection )
				collection.CollectionChanged -= OnCollectionChanged;
		}

		/// <summary>
		/// Takes a parameter value only while IsFirstInit holds, so later renders cannot override a
		/// bound or user-chosen index.
		/// </summary>
		void InitSelectedIndexField( int value )
		{
			if( IsFirstInit )
				SelectedIndexField = value;
		}

		/// <summary>
		/// User-side path, used by OnMouseDown. It stores the index and re-renders right away, then
		/// queues the source write and the SelectionChanged event through InvokeAsync.
		/// </summary>
		public int SelectedIndex
		{ get => SelectedIndexField;
		  set { if( SelectedIndexField != value )
		        {
					SelectedIndexField = value;

					TaskDispatcher.StateHasChangedAsync( this );

					InvokeAsync( UpdateSelectedIndexBindingAndEvents );
				}
			}
		}

		public int ReadSelectedIndex()
		{ return SelectedIndexField; }

		/// <summary>
		/// Source writes raise SelectionChanged only for a new index, so the echo of a user's change
		/// raises nothing more, and do not write back to the source.
		/// </summary>
		public void WriteSelectedIndex( int value )
		{
			if( SelectedIndexField != value )
			{
				SelectedIndexField = value;

				TaskDispatcher.StateHasChangedAsync( this );

				NotifySelectionChanged();
			}
		}

		/// <summary>
		/// Pushes the current index to the two-way binding first and only then raises
		/// SelectionChanged, so handlers see a source that already holds the new index.
		/// </summary>
		public void UpdateSelectedIndexBindingAndEvents()
		{
			BindingTree.UpdateSourceFromProperty( SelectedIndexBindingResolved );

			NotifySelectionChanged();
		}

		void InitBackgroundField( Media.Brush? value )
		{
			if( IsFirstInit )
				BackgroundField = value;
		}

		public Media.Brush Background
		{ get => BackgroundField; }

		public Media.Brush ReadBackground()
		{ return BackgroundField; }

		public void WriteBackground( Media.Brush value )
		{
			if( BackgroundField != value )
			{
				BackgroundField = value;

				TaskDispatcher.StateHasChangedAsync( this );
			}
		}

		void InitForegroundField( Media.Brush? value )
		{
			if( IsFirstInit )
				ForegroundField = value;
		}

		public Media.Brush Foreground
		{ get => ForegroundField; }

		public Media.Brush ReadForeground()
		{ return ForegroundField; }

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
		{ get => string.Empty; }

		public override string RawStyle
		{ get => $"{BackgroundString}{base.RawStyle}"; }

		/// <summary>
		/// Transparent gives "background-color: transparent; ", and any other brush is written
		/// using its string form.
		/// </summary>
		protected virtual string BackgroundString
		{
			get
			{
				if( Background == Media.Brushes.Transparent )
					return $"background-color: transparent; ";
				else
					return $"background-color: {Background}; ";
			}
		}

		const double ComboBoxHeight = 19;
		/// <summary>
		/// A NaN Height falls back to 19, giving "height: 19px; line-height: 19px; ", while a
		/// Height of 30 gives 30px for both values; matching line-height centres a single line of
		/// text vertically.
		/// </summary>
		protected override string HeightString
		{ get
			{ double height = Double.IsNaN( Height ) ? ComboBoxHeight : Height;
			  return $"height: {height}px; line-height: {height}px; ";
			}
		}

		/// <summary>
		/// True when this element's Visibility is Hidden, or when its parent is a layout container
		/// that reports itself hidden.
		/// </summary>
		public bool IsHidden
		{
			get
			{
				if( Visibility == Visibility.Hidden )
					return true;

				if( Parent is ILayoutContainer ParentLayoutContainer )
					if( ParentLayoutContainer.IsHidden )
						return true;

				return false;
			}
		}

		/// <summary>
		/// Records that the child content is loaded and retries the loaded notification, which may
		/// still wait for IsRendered.
		/// </summary>
		public void NotifyChildLoaded()
		{
			IsChildLoaded = true;

			NotifyWhenLoaded();
		}

		bool IsChildLoaded;

		protected void OnGotFocus( FocusEventArgs args )
		{ NotifyGotFocus(); }

		protected void NotifyGotFocus()
		{ GotFocus?.Invoke( this, new RoutedEventArgs( this ) ); }
		public event RoutedEventHandler? GotFocus;

		protected void NotifySelectionChanged()
		{ SelectionChanged?.Invoke( this, new SelectionChangedEventArgs( this ) ); }
		public override event SelectionChangedEventHandler? SelectionChanged;

		/// <summary>
		/// Selects the clicked item through the SelectedIndex setter, so the binding and
		/// SelectionChanged are updated as for any user change.
		/// </summary>
		public override void OnMouseDown( MouseEventArgs args, IItemContainer itemContainer )
		{ SelectedIndex = itemContainer.Index; }
		#endregion Presentation

		#region Logical Tree
		/// <summary>
		/// Searches by name through the content registered with SetContainer; before registration
		/// it reports no match.
		/// </summary>
		public bool FindChildByName( string name, out FrameworkElement? child )
		{
			if( Container != null )
				return Container.FindChildByName( name, out child );

			child = null;
			return false;
		}

		public ComboBoxContent<TItem>? Container = null;

		public void SetContainer( ComboBoxContent<TItem> container )
		{ Container = container; }
		#endregion Logical Tree
	}
}
