/*
 * Shows a collection of TItem as a list view whose items, selection and background come from
 * bindings resolved on first initialization. Assigning an items source subscribes to its
 * CollectionChanged events and mirrors each add, remove, replace or reset into
 * ItemContainerGenerator, followed by a re-render. A row click sets SelectedIndex, which pushes
 * the index to its TwoWay source and raises SelectionChanged; writes from the source raise the
 * event only when the index changes. Rendering cascades the control as ParentControl so
 * GridViewColumn children register in ColumnList. The loaded notice waits for both this element
 * and its content, or for the element alone while invisible.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections;
using System.Windows.Media;
using WpfLayout;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
    /// <summary>
    /// TItem is the item type the container generator is built for; items themselves arrive through
    /// the untyped ICollection source.
    /// </summary>
    public class ListViewElement<TItem>
        : ListView, ICollectionControl, ILayoutSource
        where TItem : class
    {
        /// <summary>
        /// Set by NotifyContentLoaded; one half of the gate in NotifyWhenLoaded.
        /// </summary>
        private bool IsContentLoaded;

        /// <summary>
        /// Set when the base reports this element loaded; the other half of that gate.
        /// </summary>
        private bool IsRendered;

        /// <summary>
        /// Filled by GridViewColumn children through AddGridColumn, in the order they initialize.
        /// </summary>
        public List<GridViewColumn> ColumnList { get; } = new List<GridViewColumn>();

        public ListViewElement()
        {
            // The generator holds the item containers and lives as long as the control;
            // WriteItemsSource clears and refills it rather than replacing it.
            ItemContainerGenerator = new ItemContainerGenerator<TItem>(this);
        }

        [CascadingParameter]
        public override IFrameworkElementParent? Parent { get; set; }

        /// <summary>
        /// Rendered inside the ParentControl cascade and outside the visibility check, so columns
        /// register even while the list is not visible.
        /// </summary>
        [Parameter]
        public RenderFragment? GridViewColumns { get; set; }

        [Parameter]
        public RenderFragment? Content { get; set; }

        /// <summary>
        /// Write-only: InitSelectedIndexField accepts it only while IsFirstInit holds, so changes
        /// after initialization are dropped. It shares the field with SelectedIndexFallbackValue,
        /// so when both are given the one assigned later wins.
        /// </summary>
        [Parameter]
        public int SelectedIndexInit
        {
            set
            {
                InitSelectedIndexField(value);
            }
        }

        [Parameter]
        public int SelectedIndexFallbackValue
        {
            set
            {
                InitSelectedIndexField(value);
            }
        }

        /// <summary>
        /// The string becomes a brush through SolidColorBrush.FromString and, like the fallback
        /// below, is taken only during first initialization.
        /// </summary>
        [Parameter]
        public string BackgroundColor
        {
            set
            {
                InitBackgroundField(SolidColorBrush.FromString(value));
            }
        }

        [Parameter]
        public Brush BackgroundFallbackValue
        {
            set
            {
                InitBackgroundField(value);
            }
        }

        // Binding Method B
        protected override async Task OnFirstInit()
        {
            // The bindings below are resolved against Parent and DataContext once this shared step
            // has finished.
            await FirstInit(Parent);

            // Bindings
            // Method B
            ItemsSourceBindingResolved = await BindingTree.ParsedBinding<ICollection>(Parent, DataContext, ItemsSourceBinding, WriteItemsSource, ReadItemsSource, Binding<ICollection>.OneWay, "ListView.ItemsSource");
            // Of the three bindings, only the selected index is TwoWay; items and background flow
            // from the source into the control alone.
            SelectedIndexBindingResolved = await BindingTree.ParsedBinding<int>(Parent, DataContext, SelectedIndexBinding, WriteSelectedIndex, ReadSelectedIndex, Binding<int>.TwoWay, "ListView.SelectedIndex");
            BackgroundBindingResolved = await BindingTree.ParsedBinding<Brush>(Parent, DataContext, BackgroundBinding, WriteBackground, ReadBackground, Binding<Brush>.OneWay, "ListView.Background");

            // **************************************************
            // Temp
            // Invoking delays the calls after BuildRenderTree, otherwise mysterious nullpointer exceptions will occur

            // Bindings
            // Register write call backs
            // Register Binding
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ItemsSourceBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));
            // SelectedIndex comes last, so when WriteSelectedIndex raises SelectionChanged,
            // SelectedItem can already walk the items written above.
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(SelectedIndexBindingResolved));

            // Handlers are named by the GotFocusEvent and SelectionChangedEvent parameters; they
            // are attached after the initial pushes, so a SelectionChanged raised by those pushes
            // does not reach them.
            GotFocus += EventTools.ResolveHandler<RoutedEventHandler>(this, GotFocusEvent);
            SelectionChanged += EventTools.ResolveHandler<SelectionChangedEventHandler>(this, SelectionChangedEvent);

            // First init is marked complete here, after all three bindings are pushed; the
            // override below is empty, so calling SetIsFirstInitCompleted on this type does
            // nothing.
            base.SetIsFirstInitCompleted();
        }

        protected override void SetIsFirstInitCompleted()
        {
        }

        /// <summary>
        /// Keeps the base loaded notice to a single call.
        /// </summary>
        private bool IsLoaded;

        /// <summary>
        /// Records that rendering happened; the base notice waits in NotifyWhenLoaded for the
        /// content as well.
        /// </summary>
        protected override void NotifyThisElementLoaded()
        {
            IsRendered = true;

            NotifyWhenLoaded();
        }

        private void NotifyWhenLoaded()
        {
            if (!IsLoaded && IsRendered)
            {
                // While IsVisible is false BuildRenderTree omits Content, so the notice is raised
                // on rendering alone instead of waiting for NotifyContentLoaded.
                if (IsContentLoaded || !IsVisible)
                {
                    // Set first, so the notice is raised once.
                    IsLoaded = true;
                    base.NotifyThisElementLoaded();
                }
            }
        }

        public ItemContainerGenerator<TItem> ItemContainerGenerator { get; }

        /// <summary>
        /// Called from each GridViewColumn's OnInitialized through the ParentControl cascade.
        /// </summary>
        public override void AddGridColumn(GridViewColumn gridViewColumn)
        {
            ColumnList.Add(gridViewColumn);
        }

        /// <summary>
        /// Reads the field directly, so it is whatever the ItemsSource binding last wrote, or null.
        /// </summary>
        public override ICollection? Items => ReadItemsSource();
        /// <summary>
        /// Joins string items with semicolons, starting from an empty string so no leading
        /// separator appears: ["a","b","c"] goes "" → "a" → "a;b" → "a;b;c". A null source or one
        /// that is not an ICollection&lt;string&gt; gives an empty string.
        /// </summary>
        public string ItemsSource => ItemsSourceField switch
        {
            System.Collections.Generic.ICollection<string> list => list.Aggregate(string.Empty, (x, y) => x += x.Length > 0 ? $";{y}" : y),
            _ => string.Empty
        };

        private ICollection? ItemsSourceField;

        public Binding<ICollection?> ItemsSourceBindingResolved { get; set; } = Binding<ICollection?>.None;

        public ICollection? ReadItemsSource()
        {
            return ItemsSourceField;
        }

        /// <summary>
        /// Compares by reference, so writing the same instance again does nothing; changes inside
        /// it reach the view only through CollectionChanged.
        /// </summary>
        public void WriteItemsSource(ICollection? value)
        {
            if (ItemsSourceField != value)
            {
                // Detaching the old source keeps it from driving this view after it has been
                // replaced.
                if (ItemsSourceField is System.Collections.Specialized.INotifyCollectionChanged oldNotifyCollectionChanged)
                {
                    oldNotifyCollectionChanged.CollectionChanged -= OnCollectionChanged;
                }

                ItemsSourceField = value;

                if (ItemsSourceField is System.Collections.Specialized.INotifyCollectionChanged newNotifyCollectionChanged)
                {
                    newNotifyCollectionChanged.CollectionChanged += OnCollectionChanged;
                }

                // Containers are rebuilt from scratch, so the whole new collection is inserted at
                // index 0; a null or empty source only needs a re-render.
                ItemContainerGenerator.Clear();

                // For a null source ItemsSourceField?.Count is null and null > 0 is false, so null
                // takes the else branch too.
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
        /// Maps each collection action onto the generator. Move throws NotSupportedException, an
        /// unknown action throws ArgumentException, and an event missing its NewItems or OldItems
        /// throws ArgumentException before anything changes.
        /// </summary>
        private void OnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        var collection = e.NewItems ?? throw new ArgumentException("NewItems");

                        OnCollectionAdd(e.NewStartingIndex, collection);
                    }

                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        var collection = e.OldItems ?? throw new ArgumentException("OldItems");

                        OnCollectionRemove(e.OldStartingIndex, collection);
                    }

                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    {
                        var collectionOld = e.OldItems ?? throw new ArgumentException("OldItems");
                        var collectionNew = e.NewItems ?? throw new ArgumentException("NewItems");

                        // Only the new items go to ReplaceRange, starting at NewStartingIndex; the
                        // old list serves only the non-empty check.
                        OnCollectionReplace(e.NewStartingIndex, collectionOld, collectionNew);
                    }

                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    OnCollectionReset();
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    throw new NotSupportedException("Move action not supported");

                default:
                    throw new ArgumentException("Action");
            }
        }

        /// <summary>
        /// An empty batch changes nothing and skips the re-render.
        /// </summary>
        private void OnCollectionAdd(int startingIndex, ICollection collection)
        {
            if (collection.Count > 0)
            {
                ItemContainerGenerator.InsertRange(startingIndex, collection);

                // Update UI
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        private void OnCollectionRemove(int startingIndex, ICollection collection)
        {
            if (collection.Count > 0)
            {
                ItemContainerGenerator.RemoveRange(startingIndex, collection);

                // Update UI
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        /// <summary>
        /// Both lists must be non-empty; if either is empty the event is ignored.
        /// </summary>
        private void OnCollectionReplace(int startingIndex, ICollection oldCollection, ICollection newCollection)
        {
            if (oldCollection.Count > 0
                && newCollection.Count > 0)
            {
                ItemContainerGenerator.ReplaceRange(startingIndex, newCollection);

                // Update UI
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        /// <summary>
        /// Acts only when containers exist; with none, nothing is cleared or read again. The !
        /// relies on the reset coming from the current ItemsSourceField, which is non-null while
        /// subscribed, since WriteItemsSource detaches a replaced source.
        /// </summary>
        private void OnCollectionReset()
        {
            if (!ItemContainerGenerator.IsEmpty)
            {
                ItemContainerGenerator.Clear();
                // A reset source may still hold items, e.g. after a sort, so they are read again.
                ItemContainerGenerator.InsertRange(0, ItemsSourceField!);

                // Update UI
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        /// <summary>
        /// A source that outlives this control must not keep it alive or keep calling it.
        /// </summary>
        public override void Dispose()
        {
            // In this override, the CollectionChanged subscription is the one thing released.
            if (ItemsSourceField is System.Collections.Specialized.INotifyCollectionChanged collection)
            {
                collection.CollectionChanged -= OnCollectionChanged;
            }
        }

        [Parameter]
        public string ItemsSourceBinding { get; set; } = string.Empty;

        ///////////////////////////////////////////////////////

        private int SelectedIndexField = -1;

        /// <summary>
        /// -1 in SelectedIndexField means no selection, for which SelectedItem returns null. Values
        /// given here count only while IsFirstInit holds.
        /// </summary>
        private void InitSelectedIndexField(int value)
        {
            if (IsFirstInit)
            {
                SelectedIndexField = value;
            }
        }

        public int SelectedIndex
        {
            get
            {
                return SelectedIndexField;
            }
            set
            {
                // An unchanged index does nothing. A new one is stored, a re-render is requested,
                // and UpdateSelectedIndexBindingAndEvents is queued on the component's dispatcher
                // without awaiting it.
                if (SelectedIndexField != value)
                {
                    SelectedIndexField = value;

                    // Async
                    TaskDispatcher.StateHasChangedAsync(this);

                    // Do not wait
                    _ = InvokeAsync(UpdateSelectedIndexBindingAndEvents);
                }
            }
        }

        [Parameter]
        public string SelectedIndexBinding { get; set; } = string.Empty;

        public Binding<int> SelectedIndexBindingResolved { get; set; } = Binding<int>.None;

        /// <summary>
        /// When false, OnMouseDown ignores clicks; code and bindings can still change
        /// SelectedIndex.
        /// </summary>
        [Parameter]
        public bool IsSelectable { get; set; } = true;

        /// <summary>
        /// Read half of the TwoWay pair handed to the binding in OnFirstInit.
        /// </summary>
        public int ReadSelectedIndex()
        {
            return SelectedIndexField;
        }

        /// <summary>
        /// Write from the binding source: re-renders and raises SelectionChanged only when the
        /// index changes.
        /// </summary>
        public void WriteSelectedIndex(int value)
        {
            // Unlike the SelectedIndex setter, this path does not push back to the source, since
            // the value came from it.
            if (SelectedIndexField != value)
            {
                SelectedIndexField = value;

                // Visual Tree
                // Method 2: Async
                TaskDispatcher.StateHasChangedAsync(this);

                // Only a new value raises it, so the echo of a user's change raises nothing more.
                NotifySelectionChanged();
            }
        }

        /// <summary>
        /// The source is written before SelectionChanged is raised, so a handler reading the bound
        /// property sees the new index.
        /// </summary>
        public void UpdateSelectedIndexBindingAndEvents()
        {
            // Method B
            // TwoWay write source requested from UI
            BindingTree.UpdateSourceFromProperty(SelectedIndexBindingResolved);

            NotifySelectionChanged();
        }

        /// <summary>
        /// ICollection has no indexer, so the item is found by counting down during enumeration.
        /// With index 2 over [a, b, c]: a (2→1), b (1→0), then c matches 0 and is returned. A
        /// negative index, an index past the end, or no items gives null.
        /// </summary>
        public override object? SelectedItem
        {
            get
            {
                if (Items != null
                    && Items.Count > 0)
                {
                    int index = SelectedIndexField;

                    if (index >= 0)
                    {
                        foreach (var item in Items)
                        {
                            if (index-- == 0)
                            {
                                return item;
                            }
                        }
                    }
                }

                return null;
            }
        }

        ///////////////////////////////////////////////////////

        [Parameter]
        public string CollectionType { get; set; } = string.Empty;

        ///////////////////////////////////////////////////////

        // Background
        // Method C

        private Brush BackgroundField = Brushes.Transparent;

        /// <summary>
        /// Same rule as InitSelectedIndexField: the value counts only while IsFirstInit holds.
        /// </summary>
        private void InitBackgroundField(Brush value)
        {
            if (IsFirstInit)
            {
                BackgroundField = value;
            }
        }

        /// <summary>
        /// Read-only: after initialization only WriteBackground, called through the OneWay binding,
        /// changes it.
        /// </summary>
        public Brush Background => BackgroundField;

        public Binding<Brush> BackgroundBindingResolved { get; set; } = Binding<Brush>.None;

        [Parameter]
        public string BackgroundBinding { get; set; } = string.Empty;

        public Brush ReadBackground()
        {
            return BackgroundField;
        }

        /// <summary>
        /// Re-renders only when the brush differs from the current one.
        /// </summary>
        public void WriteBackground(Brush value)
        {
            if (BackgroundField != value)
            {
                BackgroundField = value;

                // *****
                // Method C
                TaskDispatcher.StateHasChangedAsync(this);
                // *****
            }
        }

        ///////////////////////////////////////////////////////

        // **************************************************

        // HTML Style Strings

        protected override string DisplayType => string.Empty;

        ///////////////////////////////////////////////////////

        [Parameter]
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; } = ScrollBarVisibility.Hidden;

        [Parameter]
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; } = ScrollBarVisibility.Visible;


        /// <summary>
        /// The base style comes last, so where it repeats a property its value wins in the inline
        /// style.
        /// </summary>
        public override string RawStyle => $"{BackgroundString}{HorizontalScrollString}{VerticalScrollString}{base.RawStyle}";

        /// <summary>
        /// A transparent background emits no declaration at all.
        /// </summary>
        protected virtual string BackgroundString => Background == Brushes.Transparent ? string.Empty : $"background-color: {Background}; ";

        protected virtual string HorizontalScrollString => ControlTools.HorizontalScrollString(HorizontalScrollBarVisibility);

        protected virtual string VerticalScrollString => ControlTools.VerticalScrollString(VerticalScrollBarVisibility);

        // **************************************************

        public bool IsHidden
        {
            // Hidden if this element's Visibility is Hidden or its parent is a layout container
            // that reports itself hidden.
            get
            {
                if (Visibility == Visibility.Hidden)
                {
                    return true;
                }
                else if (Parent is ILayoutContainer layoutContainer
                         && layoutContainer.IsHidden)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Second half of the loaded gate: once the element has rendered, whichever of this and
        /// NotifyThisElementLoaded arrives last raises the notice.
        /// </summary>
        public void NotifyContentLoaded()
        {
            IsContentLoaded = true;

            NotifyWhenLoaded();
        }

        //GotFocus

        [Parameter]
        public string GotFocusEvent { get; set; }= string.Empty;

        /// <summary>
        /// Bound to the list div's onfocus in BuildRenderTree.
        /// </summary>
        protected void OnGotFocus(FocusEventArgs args)
        {
            NotifyGotFocus();
        }

        protected void NotifyGotFocus()
        {
            GotFocus?.Invoke(this, new RoutedEventArgs(this));
        }

        /// <summary>
        /// Raisers use ?.Invoke, so with no subscriber nothing is called.
        /// </summary>
        public event RoutedEventHandler GotFocus = null!;

        // **************************************************

        // Event SelectionChanged
        // SelectionChangedEvent="{0}.OnSelectionChanged" - Click a row

        [Parameter]
        public string SelectionChangedEvent { get; set; } = string.Empty;

        /// <summary>
        /// Raised from both the source write and the UI path, each only after the index actually
        /// changed.
        /// </summary>
        protected void NotifySelectionChanged()
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(this));
        }

        public override event SelectionChangedEventHandler SelectionChanged = null!;

        // **************************************************

        public override void OnMouseDown(MouseEventArgs args, IItemContainer itemContainer)
        {
            // The container's Index becomes the new SelectedIndex, taking the UI path that also
            // updates the TwoWay source.
            if (IsSelectable)
            {
                SelectedIndex = itemContainer.Index;
            }
        }

        /// <summary>
        /// Scrolls the item's table row into view; the first row is the header.
        /// </summary>
        public override void ScrollIntoView(object item)
        {
            // Items are matched with object.Equals, so an item's own Equals override counts and
            // the first match wins; an item not found scrolls nothing. Index 2 is passed as 3 to
            // step past the header row.
            int index = ItemContainerGenerator.ItemContainerList.FindIndex(container => Equals(container.Item, item));
            if (index >= 0)
                InvokeAsync(() => ScrollIntoView(":scope > div > table > tr", index + 1));
        }

        ///////////////////////////////////////////////////////
        // Name scope

        public bool FindChildByName(string name, out FrameworkElement? child)
        {
            // Delegates to the content container set by SetContainer; before that no name is
            // found.
            if (Container != null)
            {
                return Container.FindChildByName(name, out child);
            }

            child = null;

            return false;
        }

        ///////////////////////////////////////////////////////

        public ListViewContent<TItem>? Container = null;

        /// <summary>
        /// Stores the content container that name lookups go to; a later call replaces it.
        /// </summary>
        public void SetContainer(ListViewContent<TItem> container)
        {
            Container = container;
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            {
                // The cascade name matches GridViewColumn's ParentControl parameter, which is how
                // columns reach AddGridColumn.
                __builder.OpenComponent<CascadingValue<ListViewElement<TItem>>>(0);
                __builder.AddAttribute(1, "Value", 
                this
                );
                __builder.AddAttribute(2, "Name", "ParentControl");
                __builder.AddAttribute(3, "ChildContent", (RenderFragment)((__builder2) => {
                 __builder2.AddMarkupContent(4, "\r\n\r\n");
                __builder2.AddContent(5, GridViewColumns);
                __builder2.AddMarkupContent(6, "\r\n    \r\n");
                // When not visible, neither the div nor Content is rendered and Self is not
                // captured.
                if (IsVisible) {
                __builder2.AddContent(7, "    ");
                __builder2.OpenElement(8, "div");
                __builder2.AddAttribute(9, "style", "pointer-events: visible; " + FrameworkStyle);
                // tabindex 0 lets the div take focus, so that onfocus fires.
                __builder2.AddAttribute(16, "tabindex", "0");
                __builder2.AddAttribute(17, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnGotFocus));
                // Self receives the reference to this div once it is rendered.
                __builder2.AddElementReferenceCapture(10, (__value) => {
                    Self = __value;
            }
            );
                __builder2.AddMarkupContent(11, "\r\n        ");
                __builder2.AddContent(12, Content);
                __builder2.AddMarkupContent(13, "\r\n    ");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(14, "\r\n");
                } // End if (IsVisible)
                __builder2.AddMarkupContent(15, "\r\n");
                }
                ));
                __builder.CloseComponent();
            }
        }
    }
}
