/*
 * Renders a collection of items as a Blazor component. It mirrors a bound collection into an
 * ItemContainerGenerator and cascades itself to its child content. On first init it resolves the
 * ItemsSource and Background bindings, applies their current values, and only then marks init as
 * complete. WriteItemsSource moves the collection-change subscription to the new collection and
 * rebuilds the generator, and later Add, Remove, Replace and Reset notices patch the generator and
 * request a re-render. The control reports itself loaded once it has rendered and either its
 * content has reported loaded or it is invisible.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class ItemsControlElement<TItem> : ItemsControl, ILayoutSource where TItem : class
    {
        // Members

        private bool IsLoaded;
        /// <summary>
        /// The current source collection, null until a binding writes one. WriteItemsSource and
        /// Dispose read it to unsubscribe from the same collection they subscribed to.
        /// </summary>
        private ICollection ItemsSourceField;

        /// <summary>
        /// Set by NotifyContentLoaded and read by NotifyWhenLoaded, which waits for it unless the
        /// control is invisible.
        /// </summary>
        public bool IsContentLoaded;
        /// <summary>
        /// Set by NotifyThisElementLoaded once the element has rendered; no loaded notice is sent
        /// before this.
        /// </summary>
        public bool IsRendered;
        /// <summary>
        /// Set through SetContainer. While it is null, FindChildByName finds nothing.
        /// </summary>
        public ItemsControlContent<TItem> Container;

        // Bindings

        public Binding<ICollection> ItemsSourceBindingResolved { get; set; } = Binding<ICollection>.None;
        public Binding<Brush> BackgroundBindingResolved { get; set; } = Binding<Brush>.None;

        // Fields

        private Brush BackgroundField = Brushes.Transparent;

        // Children

        public List<FrameworkElement> Children { get; } = new List<FrameworkElement>();

        // Parameters

        [CascadingParameter] public override IFrameworkElementParent Parent { get; set; }

        [Parameter] public string ItemsSourceBinding { get; set; } = string.Empty;
        [Parameter] public string ItemTemplateKey { get; set; } = string.Empty;
        [Parameter] public string ItemTemplateSelectorKey { get; set; } = string.Empty;

        [Parameter] public string CollectionType { get; set; } = string.Empty;
        /// <summary>
        /// Parsed with SolidColorBrush.FromString. Like BackgroundFallbackValue, it only counts
        /// during first init.
        /// </summary>
        [Parameter] public string BackgroundColor { set => InitBackgroundField(SolidColorBrush.FromString(value)); }

        [Parameter] public Brush BackgroundFallbackValue { set => InitBackgroundField(value); }
        [Parameter] public string BackgroundBinding { get; set; } = string.Empty;

        [Parameter] public Orientation PanelOrientation { get; set; }
        [Parameter] public bool PanelWrap { get; set; }

        [Parameter] public RenderFragment? ChildContent { get; set; }

        // Constructor

        public ItemsControlElement()
        {
            // Created in the constructor, so it already exists when the ItemsSource binding first
            // writes a source, since WriteItemsSource clears and fills it.
            ItemContainerGenerator = new ItemContainerGenerator<TItem>(this);
        }

        // Load

        protected override async Task OnFirstInit()
        {
            // The shared setup runs first, before the bindings below, which are given Parent and
            // DataContext.
            await FirstInit(Parent);

            // Each binding gets this control's Write and Read pair, so a value from the source
            // arrives through WriteItemsSource or WriteBackground.
            ItemsSourceBindingResolved = await BindingTree.ParsedBinding<ICollection>(Parent, DataContext, ItemsSourceBinding, WriteItemsSource, ReadItemsSource, Binding<ICollection>.OneWay, "ItemsControl.ItemsSource");
            BackgroundBindingResolved = await BindingTree.ParsedBinding<Brush>(Parent, DataContext, BackgroundBinding, WriteBackground, ReadBackground, Binding<Brush>.OneWay, "ItemsControl.Background");

            // Pulls the current source values in now, through the dispatcher, so the generator is
            // filled before init is marked complete.
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ItemsSourceBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved));


            // Calls the base version directly, because this class's override is empty. Init
            // therefore completes only after both bindings have been applied.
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
        /// Records that rendering happened, then leaves the loaded notice to NotifyWhenLoaded,
        /// which may still be waiting for the content.
        /// </summary>
        protected override void NotifyThisElementLoaded()
        {
            IsRendered = true;

            NotifyWhenLoaded();
        }

        private void NotifyWhenLoaded()
        {
            // The list is not loaded until all items are loaded.
            // Check if the list is not already loaded.
            // Check if the list items are loaded.
            // Check if the list is rendered.

            if (!IsLoaded && IsRendered)
            {
                // An invisible control renders no div and no ChildContent, so no content load
                // report would come. Skipping the wait in that case keeps loading from stalling.
                if (IsContentLoaded || !IsVisible)
                {
                    // Set before notifying, so a later call from either path sends nothing again.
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
        /// source, or a collection of non-string items, gives an empty string.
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
        /// Called by the ItemsSource binding. For a new reference, it moves the change subscription
        /// to the new collection, empties the generator and refills it from index 0. Writing the
        /// same reference again does nothing, so the items are not rebuilt.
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
                // The null-conditional access lets a null source fall into the empty branch.
                if (ItemsSourceField?.Count > 0)
                {
                    OnCollectionAdd(0, ItemsSourceField);
                }
                else
                {
                    // A null or empty source adds nothing, so the cleared items are re-rendered
                    // here.
                    TaskDispatcher.StateHasChangedAsync(this);
                }
            }
        }

        /// <summary>
        /// Turns each collection notice into a generator edit. A notice missing its item list, a
        /// Move, or an unknown action throws; because the event handler runs synchronously, that
        /// exception reaches the code that raised the change.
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
                        // items are used only for the non-empty check in OnCollectionReplace.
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

        /// <summary>
        /// An empty batch is skipped, so no render is requested for it.
        /// </summary>
        private void OnCollectionAdd(int startingIndex, ICollection collection)
        {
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

        // Background

        private void InitBackgroundField(Brush value)
        {
            // Values are kept only during first init. Later parameter sets are dropped, so a value
            // written by the Background binding stays in place.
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
        /// The background rule is placed before the base style.
        /// </summary>
        public override string RawStyle => BackgroundString + base.RawStyle;

        /// <summary>
        /// Transparent, the default, adds no rule. Any other brush is written as background-color
        /// using the brush's string form.
        /// </summary>
        protected virtual string BackgroundString => Background == Brushes.Transparent ? string.Empty : $"background-color: {Background}; ";

        // Hidden

        public bool IsHidden
        {
            // True when this control's Visibility is Hidden, or when the parent is an
            // ILayoutContainer that reports itself hidden.
            get
            {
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

        // Input

        public override void OnMouseDown(MouseEventArgs args, IItemContainer itemContainer)
        {
            // Not possible on items control.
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

        public void SetContainer(ItemsControlContent<TItem> container)
        {
            Container = container;
        }

        // Render

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cascades this control under the name ParentControl so the child content can reach
            // it. The div and the child content render only while the control is visible.
            builder.OpenComponent<CascadingValue<ItemsControlElement<TItem>>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "Name", "ParentControl");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                if (IsVisible)
                {
                    content.OpenElement(4, "div");
                    content.AddAttribute(5, "style", "pointer-events: visible; " + FrameworkStyle);
                    // Stores the rendered div in Self for use from code.
                    content.AddElementReferenceCapture(6, value => Self = value);
                    content.AddContent(7, ChildContent);
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
    }
}
