/*
 * Renders a selectable list as a Blazor component. It mirrors a bound collection into an
 * ItemContainerGenerator, tracks a selected index, and cascades itself to its child content. On
 * first init it resolves the ItemsSource, SelectedIndex and Background bindings, applies their
 * current values, attaches the GotFocus, SelectionChanged and KeyDown handlers named by
 * parameters, and only then marks init complete. Selection flows both ways. A click or code sets
 * SelectedIndex, which writes back to the source and raises SelectionChanged, while the binding
 * writes in through WriteSelectedIndex without writing back. Collection notices patch the
 * generator and request a re-render, and loading is reported once the control has rendered and its
 * content has loaded, or once it has rendered while invisible.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class ListBoxElement<TItem> : ListBox, ICollectionControl, ILayoutSource where TItem : class
    {
        // Members

        private bool IsRendered;
        /// <summary>
        /// Set by NotifyContentLoaded. NotifyWhenLoaded waits for it unless the control is
        /// invisible.
        /// </summary>
        private bool IsContentLoaded;
        /// <summary>
        /// The current source collection, null until a binding writes one. It is kept so the change
        /// subscription can be removed from the same collection.
        /// </summary>
        private ICollection ItemsSourceField;
        /// <summary>
        /// Set through SetContainer. While it is null, FindChildByName finds nothing.
        /// </summary>
        public ListBoxContent<TItem> Container;

        // Bindings

        public Binding<ICollection> ItemsSourceBindingResolved { get; set; } = Binding<ICollection>.None;
        /// <summary>
        /// Two-way, unlike the other two bindings: a selection made in this control is written back
        /// to the source.
        /// </summary>
        public Binding<int> SelectedIndexBindingResolved { get; set; } = Binding<int>.None;
        public Binding<Brush> BackgroundBindingResolved { get; set; } = Binding<Brush>.None;

        // Fields

        private int SelectedIndexField = -1;
        private Brush BackgroundField = Brushes.Transparent;

        // Parameters

        [CascadingParameter] public override IFrameworkElementParent Parent { get; set; }

        [Parameter] public string ItemsSourceBinding { get; set; } = string.Empty;
        [Parameter] public string SelectedIndexBinding { get; set; } = string.Empty;
        /// <summary>
        /// When false, clicks leave SelectedIndex unchanged, but code and the binding can still set
        /// it.
        /// </summary>
        [Parameter] public bool IsSelectable { get; set; } = true;
        [Parameter] public string ItemTemplateKey { get; set; } = string.Empty;
        [Parameter] public string ItemTemplateSelectorKey { get; set; } = string.Empty;

        [Parameter] public string CollectionType { get; set; } = string.Empty;
        /// <summary>
        /// Parsed with SolidColorBrush.FromString and applied only during first init, unlike
        /// BorderBrushColor below, which sets BorderBrush directly at any time.
        /// </summary>
        [Parameter] public string BackgroundColor { set => InitBackgroundField(SolidColorBrush.FromString(value)); }
        [Parameter] public string BorderBrushColor { set => BorderBrush = SolidColorBrush.FromString(value); }

        /// <summary>
        /// The initial value and the fallback both write the same field, and only during first
        /// init, so whichever is set last wins.
        /// </summary>
        [Parameter] public int SelectedIndexInit { set => InitSelectedIndexField(value); }
        [Parameter] public int SelectedIndexFallbackValue { set => InitSelectedIndexField(value); }
        [Parameter] public Brush BackgroundFallbackValue { set => InitBackgroundField(value); }
        [Parameter] public string BackgroundBinding { get; set; } = string.Empty;
        [Parameter] public Brush BorderBrush { get; set; } = Brushes.ListBoxBorder;
        [Parameter] public Thickness BorderThickness { get; set; } = DefaultListBoxThickness;
        [Parameter] public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; } = ScrollBarVisibility.Hidden;
        [Parameter] public ScrollBarVisibility VerticalScrollBarVisibility { get; set; } = ScrollBarVisibility.Visible;

        [Parameter] public Orientation PanelOrientation { get; set; }

        [Parameter] public bool IsDragDrop { get; set; }
        [Parameter] public bool IsDragDropTarget { get; set; }

        [Parameter] public string GotFocusEvent { get; set; } = string.Empty;
        [Parameter] public string SelectionChangedEvent { get; set; } = string.Empty;
        [Parameter] public string KeyDownEvent { get; set; } = string.Empty;

        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// A thickness of 1 on every side, used as the BorderThickness default.
        /// </summary>
        public static Thickness DefaultListBoxThickness { get; } = new Thickness(1);

        // Constructor

        public ListBoxElement()
        {
            // Created in the constructor, so it exists before the ItemsSource binding first writes
            // a source.
            ItemContainerGenerator = new ItemContainerGenerator<TItem>(this);
        }

        // Load

        protected override async Task OnFirstInit()
        {
            // The shared setup runs before the bindings below, which are given Parent and
            // DataContext.
            await FirstInit(Parent);

            // Each binding gets this control's Write and Read pair, so values from the source come
            // in through the Write methods.
            ItemsSourceBindingResolved = await BindingTree.ParsedBinding<ICollection>(Parent, DataContext, ItemsSourceBinding, WriteItemsSource, ReadItemsSource, Binding<ICollection>.OneWay, "ListBox.ItemsSource");
            SelectedIndexBindingResolved = await BindingTree.ParsedBinding<int>(Parent, DataContext, SelectedIndexBinding, WriteSelectedIndex, ReadSelectedIndex, Binding<int>.TwoWay, "ListBox.SelectedIndex");
            BackgroundBindingResolved = await BindingTree.ParsedBinding<Brush>(Parent, DataContext, BackgroundBinding, WriteBackground, ReadBackground, Binding<Brush>.OneWay, "ListBox.Background");

            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ItemsSourceBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));
            // SelectedIndex is applied last, after the items and the background have been pulled
            // in.
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(SelectedIndexBindingResolved));

            // The handlers are looked up from the names given as parameters and added after the
            // bindings are applied. Any SelectionChanged raised while the bindings are applied
            // therefore comes before the named handler is attached.
            GotFocus += EventTools.ResolveHandler<RoutedEventHandler>(this, GotFocusEvent);
            SelectionChanged += EventTools.ResolveHandler<SelectionChangedEventHandler>(this, SelectionChangedEvent);
            KeyDown += EventTools.ResolveHandler<KeyEventHandler>(this, KeyDownEvent);

            // Calls the base version directly because this class's override is empty, so init
            // completes only after bindings and handlers are in place.
            base.SetIsFirstInitCompleted();
        }

        /// <summary>
        /// Left empty so that calls through the virtual method change nothing; OnFirstInit alone
        /// decides when init is complete.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
            // Do nothing.
        }

        /// <summary>
        /// Guards NotifyWhenLoaded so the loaded notice goes out at most once.
        /// </summary>
        private bool IsLoaded;

        /// <summary>
        /// Records that rendering happened, then leaves the notice to NotifyWhenLoaded, which may
        /// still be waiting for the content.
        /// </summary>
        protected override void NotifyThisElementLoaded()
        {
            IsRendered = true;

            NotifyWhenLoaded();
        }

        private void NotifyWhenLoaded()
        {
            // The list is not loaded until all items are loaded.
            // Check if the list items are loaded.
            // Check if the list is rendered.

            if (!IsLoaded && IsRendered)
            {
                // An invisible control renders no div and no ChildContent, so no content load
                // report would come. Skipping the wait keeps loading from stalling.
                if (IsContentLoaded || !IsVisible)
                {
                    // Set first, so the notice is raised once.
                    IsLoaded = true;
                    base.NotifyThisElementLoaded();
                }
            }
        }

        // Generator

        public ItemContainerGenerator<TItem> ItemContainerGenerator { get; }

        // ItemsSource

        public override ICollection Items => ReadItemsSource();

        /// <summary>
        /// Joins a string collection with semicolons: for example, a, b and c give a;b;c. A null
        /// source or non-string items give an empty string.
        /// </summary>
        public string ItemsSource
        {
            get
            {
                ICollection<string> strings = ItemsSourceField as ICollection<string>;
                if (strings != null)
                {
                    string text = string.Empty;
                    foreach (string? s in strings)
                    {
                        if (text.Length > 0)
                        {
                            text += ";";
                        }
                        text += s;
                    }
                    return text;
                }
                return string.Empty;
            }
        }

        public ICollection ReadItemsSource()
        {
            return ItemsSourceField;
        }

        /// <summary>
        /// Called by the ItemsSource binding. For a new reference, it moves the change
        /// subscription, empties the generator and refills it from index 0. The same reference does
        /// nothing.
        /// </summary>
        public void WriteItemsSource(ICollection value)
        {
            if (ItemsSourceField != value)
            {
                if (ItemsSourceField is INotifyCollectionChanged oldCollection)
                {
                    oldCollection.CollectionChanged -= OnCollectionChanged;
                }
                ItemsSourceField = value;
                if (ItemsSourceField is INotifyCollectionChanged newCollection)
                {
                    newCollection.CollectionChanged += OnCollectionChanged;
                }
                ItemContainerGenerator.Clear();
                // The null-conditional access lets a null source fall into the empty branch, which
                // still requests a render of the cleared list.
                if (ItemsSourceField?.Count > 0)
                {
                    OnCollectionAdd(0, ItemsSourceField);
                }
                else
                {
                    TaskDispatcher.StateHasChangedAsync(this);
                }
            }
        }

        /// <summary>
        /// Turns each collection notice into a generator edit. A notice missing its item list, a
        /// Move, or an unknown action throws back to the code that raised the change.
        /// </summary>
        private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        IList newItemsLocal = e.NewItems ?? throw new ArgumentException("NewItems");
                        OnCollectionAdd(e.NewStartingIndex, newItemsLocal);
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        IList oldItemsLocal = e.OldItems ?? throw new ArgumentException("OldItems");
                        OnCollectionRemove(e.OldStartingIndex, oldItemsLocal);
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        IList oldItemsLocal = e.OldItems ?? throw new ArgumentException("OldItems");
                        IList newItemsLocal = e.NewItems ?? throw new ArgumentException("NewItems");
                        // Only the new items and NewStartingIndex go to the generator. The old
                        // items serve only for the non-empty check.
                        OnCollectionReplace(e.NewStartingIndex, oldItemsLocal, newItemsLocal);
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        OnCollectionReset();
                        break;
                    }
                case NotifyCollectionChangedAction.Move:
                    {
                        throw new NotSupportedException("Move action not supported");
                    }
                default:
                    {
                        throw new ArgumentException("Action");
                    }
            }
        }

        private void OnCollectionAdd(int startingIndex, ICollection collection)
        {
            // An empty batch is skipped, so no render is requested for it.
            if (collection.Count > 0)
            {
                ItemContainerGenerator.InsertRange(startingIndex, collection);
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        private void OnCollectionRemove(int startingIndex, ICollection collection)
        {
            if (collection.Count > 0)
            {
                ItemContainerGenerator.RemoveRange(startingIndex, collection);
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        private void OnCollectionReplace(int startingIndex, ICollection oldCollection, ICollection newCollection)
        {
            if (oldCollection.Count > 0 && newCollection.Count > 0)
            {
                ItemContainerGenerator.ReplaceRange(startingIndex, newCollection);
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        private void OnCollectionReset()
        {
            // Acts only when the generator already holds containers.
            if (!ItemContainerGenerator.IsEmpty)
            {
                ItemContainerGenerator.Clear();
                // A reset source may still hold items, e.g. after a sort, so they are read again.
                ItemContainerGenerator.InsertRange(0, ItemsSourceField!);
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        /// <summary>
        /// A source that outlives this control must not keep it alive or keep calling it.
        /// </summary>
        public override void Dispose()
        {
            if (ItemsSourceField is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged -= OnCollectionChanged;
            }
        }

        // SelectedIndex

        private void InitSelectedIndexField(int value)
        {
            // Values are kept only during first init, so later parameter sets cannot overwrite an
            // index written by the binding or by a click.
            if (IsFirstInit)
            {
                SelectedIndexField = value;
            }
        }

        /// <summary>
        /// A new value, from a click or from code, requests a render at once. After that, through
        /// InvokeAsync, it pushes the value to the source and raises SelectionChanged. An equal
        /// value does nothing.
        /// </summary>
        public int SelectedIndex
        {
            get => SelectedIndexField;
            set
            {
                if (SelectedIndexField != value)
                {
                    SelectedIndexField = value;
                    TaskDispatcher.StateHasChangedAsync(this);
                    InvokeAsync(UpdateSelectedIndexBindingAndEvents);
                }
            }
        }

        public int ReadSelectedIndex()
        {
            return SelectedIndexField;
        }

        /// <summary>
        /// The write from the source sets the field without writing back, which avoids a loop, and
        /// raises SelectionChanged only for a new value, so the echo of a user's change raises
        /// nothing more.
        /// </summary>
        public void WriteSelectedIndex(int value)
        {
            if (SelectedIndexField != value)
            {
                SelectedIndexField = value;
                TaskDispatcher.StateHasChangedAsync(this);
                NotifySelectionChanged();
            }
        }

        /// <summary>
        /// Writes the current index back to the bound source first, then raises SelectionChanged.
        /// </summary>
        public void UpdateSelectedIndexBindingAndEvents()
        {
            BindingTree.UpdateSourceFromProperty(SelectedIndexBindingResolved);
            NotifySelectionChanged();
        }

        /// <summary>
        /// Walks Items to the selected position, because ICollection has no indexer. For example,
        /// with items x, y and z and index 2, the counter goes 1, 0, -1 and z is returned. An index
        /// of -1, an index past the end, or a null or empty source gives null.
        /// </summary>
        public override object? SelectedItem
        {
            get
            {
                if (Items != null && Items.Count > 0)
                {
                    int currentIndex = SelectedIndexField;
                    if (currentIndex >= 0)
                    {
                        foreach (object item in Items)
                        {
                            if (--currentIndex < 0)
                            {
                                return item;
                            }
                        }
                    }
                }
                return null;
            }
        }

        // Background

        private void InitBackgroundField(Brush value)
        {
            // Values are kept only during first init; afterwards the Background binding is the
            // only way to change the field.
            if (IsFirstInit)
            {
                BackgroundField = value;
            }
        }

        public Brush Background => BackgroundField;

        public Brush ReadBackground()
        {
            return BackgroundField;
        }

        /// <summary>
        /// Called by the Background binding. An equal brush requests no render.
        /// </summary>
        public void WriteBackground(Brush value)
        {
            if (BackgroundField != value)
            {
                BackgroundField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // RenderString

        protected override string DisplayType => string.Empty;
        /// <summary>
        /// Rules are joined in this order: background, border thickness, horizontal scroll,
        /// vertical scroll, then the base style.
        /// </summary>
        public override string RawStyle => $"{BackgroundString}{BorderThicknessString}{HorizontalScrollString}{VerticalScrollString}{base.RawStyle}";

        protected virtual string BackgroundString => Background == Brushes.Transparent ? string.Empty : $"background-color: {Background}; ";
        protected virtual string BorderBrushString => BorderBrush == Brushes.Transparent ? string.Empty : $"border-color: {BorderBrush}; ";
        /// <summary>
        /// ControlTools builds the border rule from both the thickness and the brush.
        /// </summary>
        protected virtual string BorderThicknessString => ControlTools.BorderThicknessString(BorderThickness, BorderBrush);
        protected virtual string HorizontalScrollString => ControlTools.HorizontalScrollString(HorizontalScrollBarVisibility);
        protected virtual string VerticalScrollString => ControlTools.VerticalScrollString(VerticalScrollBarVisibility);

        // Hidden

        public bool IsHidden
        {
            get
            {
                // True when this control's Visibility is Hidden, or when the parent is an
                // ILayoutContainer that reports itself hidden.
                if (this.Visibility == Visibility.Hidden)
                {
                    return true;
                }
                if (Parent is ILayoutContainer container && container.IsHidden)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Called once the item content has loaded. Together with the rendered flag, this lets the
        /// loaded notice go out.
        /// </summary>
        public void NotifyContentLoaded()
        {
            IsContentLoaded = true;

            NotifyWhenLoaded();
        }

        // GotFocus

        protected void OnGotFocus(FocusEventArgs args)
        {
            // Reached from the div's onfocus attribute set in BuildRenderTree.
            NotifyGotFocus();
        }

        protected void NotifyGotFocus()
        {
            GotFocus?.Invoke(this, new RoutedEventArgs(this));
        }

        /// <summary>
        /// Declared with new, so a subscriber reaching this control through a base-class reference
        /// attaches to the base event, which NotifyGotFocus does not raise.
        /// </summary>
        public new event RoutedEventHandler GotFocus;

        // SelectionChanged

        protected void NotifySelectionChanged()
        {
            // Raised both by user selection, after the write-back, and by a new value arriving
            // from the binding.
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(this));
        }

        public override event SelectionChangedEventHandler SelectionChanged;

        // KeyDown

        public void OnKeyDown(KeyboardEventArgs args)
        {
            // Only the key name is passed on to KeyDown subscribers.
            NotifyKeyDown(args.Key);
        }

        protected void NotifyKeyDown(string key)
        {
            KeyDown?.Invoke(this, new KeyEventArgs(this, key));
        }

        public event KeyEventHandler KeyDown;

        // Input

        public override void OnMouseDown(MouseEventArgs args, IItemContainer itemContainer)
        {
            // The clicked container's Index goes through the SelectedIndex setter, so the
            // selection is written back and announced.
            if (IsSelectable)
            {
                SelectedIndex = itemContainer.Index;
            }
        }

        /// <summary>
        /// Scrolls the item's rendered row, a child of the item panel, into view.
        /// </summary>
        public override void ScrollIntoView(object item)
        {
            // Matches each container's item by Equals and uses the first match. An item not found
            // scrolls nothing.
            int index = ItemContainerGenerator.ItemContainerList.FindIndex(container => Equals(container.Item, item));
            if (index >= 0)
                InvokeAsync(() => ScrollIntoView(":scope > div > div", index));
        }

        // FindName

        public bool FindChildByName(string name, out FrameworkElement? child)
        {
            // Lookup is passed to the content container; until SetContainer has run, nothing is
            // found.
            if (Container != null)
            {
                return Container.FindChildByName(name, out child);
            }

            child = null;
            return false;
        }

        public void SetContainer(ListBoxContent<TItem> container)
        {
            Container = container;
        }

        // Render

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cascades this control under the name ParentControl to the child content. The div
            // renders only while the control is visible.
            builder.OpenComponent<CascadingValue<ListBoxElement<TItem>>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "Name", "ParentControl");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                if (IsVisible)
                {
                    content.OpenElement(4, "div");
                    content.AddAttribute(5, "style", "pointer-events: visible; position: relative; box-sizing: border-box; " + FrameworkStyle);
                    // tabindex 0 lets the div take focus, which is what makes its onfocus and
                    // onkeydown handlers fire.
                    content.AddAttribute(6, "tabindex", "0");
                    content.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
                    content.AddAttribute(8, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnGotFocus));
                    // Stores the rendered div in Self for use from code.
                    content.AddElementReferenceCapture(9, value => Self = value);
                    content.AddContent(10, ChildContent);
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
    }
}
