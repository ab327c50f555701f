/*
 * Renders a tab control whose tabs come from a bound collection, with a two-way bound selected
 * index and a one-way bound background. During first init it resolves the three bindings through
 * BindingTree, pulls their source values in on the render dispatcher, attaches the named event
 * handlers and only then marks init complete. Source collection changes go through
 * OnCollectionChanged into ItemContainerGenerator, and each applied change requests a re-render. A
 * selection made on the control arms a one-shot timer whose callback pushes the index to the
 * binding and raises SelectionChanged, while a value written by the binding is applied at once.
 * Loaded is reported once, after render and after the content reports in, or right after render
 * when the control is invisible.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
    /// <summary>
    /// The control renders itself as a cascading value named "ParentControl", so child content can
    /// reach it, for example to register a TabControlContent through SetContainer.
    /// </summary>
    public class TabControlElement<TItem> : TabControl, ICollectionControl, ILayoutSource, IDisposable where TItem : class
    {
        [CascadingParameter] public override IFrameworkElementParent? Parent { get; set; }
        /// <summary>
        /// Both init parameters write the same field, and only while IsFirstInit holds, so values
        /// assigned after first init are ignored.
        /// </summary>
        [Parameter] public int SelectedIndexInit { set => InitSelectedIndexField(value); }
        [Parameter] public int SelectedIndexFallbackValue { set => InitSelectedIndexField(value); }
        /// <summary>
        /// The string is parsed with SolidColorBrush.FromString and then follows the same
        /// first-init-only rule as BackgroundFallbackValue.
        /// </summary>
        [Parameter] public string BackgroundColor { set => InitBackgroundField(SolidColorBrush.FromString(value)); }
        [Parameter] public Brush BackgroundFallbackValue { set => InitBackgroundField(value); }
        [Parameter] public string ItemsSourceBinding { get; set; } = string.Empty;
        [Parameter] public string SelectedIndexBinding { get; set; } = string.Empty;
        [Parameter] public string HeaderTemplateKey { get; set; } = string.Empty;
        [Parameter] public string HeaderTemplateSelectorKey { get; set; } = string.Empty;
        [Parameter] public string ContentTemplateKey { get; set; } = string.Empty;
        [Parameter] public string ContentTemplateSelectorKey { get; set; } = string.Empty;
        [Parameter] public string CollectionType { get; set; } = string.Empty;
        [Parameter] public string BackgroundBinding { get; set; } = string.Empty;
        [Parameter] public bool IsNoStyleHeader { get; set; } = false;
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public string TabStripPlacement { get; set; } = DefaultTabStripPlacement;
        [Parameter] public Thickness BorderThickness { get; set; } = DefaultListBoxThickness;
        [Parameter] public string GotFocusEvent { get; set; } = string.Empty;
        [Parameter] public string SelectionChangedEvent { get; set; } = string.Empty;

        public static Thickness DefaultListBoxThickness { get; } = new(1.0);
        public const string DefaultTabStripPlacement = "Top";

        // Collection

        private ICollection? ItemsSourceField;

        /// <summary>
        /// One-shot timer: the SelectedIndex setter arms it for 1 ms with an infinite period, so
        /// each arming gives at most one callback, and changes made within that 1 ms re-arm it and
        /// collapse into a single callback.
        /// </summary>
        private Timer SelectedIndexChangedTimer;
        /// <summary>
        /// IsRendered and IsContentLoaded are the two conditions NotifyWhenLoaded waits for;
        /// IsLoaded makes the base loaded notification fire only once.
        /// </summary>
        private bool IsRendered = false;
        private bool IsContentLoaded = false;
        private bool IsLoaded = false;

        /// <summary>
        /// Assigned by SetContainer and used by FindChildByName; it stays null until then.
        /// </summary>
        public TabControlContent<TItem>? Container;

        public Binding<ICollection> ItemsSourceBindingResolved { get; set; } = Binding<ICollection>.None;
        public Binding<int> SelectedIndexBindingResolved { get; set; } = Binding<int>.None;
        /// <summary>
        /// Starts at -1 and keeps it until an init parameter, the binding or the SelectedIndex
        /// setter writes a value.
        /// </summary>
        private int SelectedIndexField= -1;
        /// <summary>
        /// Can lag SelectedIndex: the setter changes only the field, and this property catches up
        /// in the timer callback, or immediately in WriteSelectedIndex and InitSelectedIndexField.
        /// </summary>
        public int SelectedContentIndex { get; private set;} = -1;
        public Binding<Brush> BackgroundBindingResolved { get; set; } = Binding<Brush>.None;
        private Brush BackgroundField = Brushes.Transparent;

        public TabControlElement()
        {
            // The timer is created with infinite due time and period, so it does not fire until
            // the SelectedIndex setter calls Change.
            ItemContainerGenerator = new ItemContainerGenerator<TItem>(this);
            SelectedIndexChangedTimer = new Timer(SelectedIndexChangedTimerCallback);
        }

        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);

            ItemsSourceBindingResolved = await BindingTree.ParsedBinding<ICollection>(Parent, DataContext, ItemsSourceBinding,
                WriteItemsSource, ReadItemsSource, Binding<ICollection>.OneWay, "TabControl.ItemsSource");

            SelectedIndexBindingResolved = await BindingTree.ParsedBinding<int>(Parent, DataContext, SelectedIndexBinding,
                WriteSelectedIndex, ReadSelectedIndex, Binding<int>.TwoWay, "TabControl.SelectedIndex");

            BackgroundBindingResolved = await BindingTree.ParsedBinding<Brush>(Parent, DataContext, BackgroundBinding,
                WriteBackground, ReadBackground, Binding<Brush>.OneWay, "TabControl.Background");
            
            // Items are applied first and the selected index last, so the index is written after
            // the tabs are inserted; each update runs through InvokeAsync on the component's
            // dispatcher.
            await InvokeAsync(new Action(() => { BindingTree.UpdatePropertyFromSource(ItemsSourceBindingResolved); }));
            await InvokeAsync(new Action(() => { BindingTree.UpdatePropertyFromSource(BackgroundBindingResolved); }));
            await InvokeAsync(new Action(() => { BindingTree.UpdatePropertyFromSource(SelectedIndexBindingResolved); }));

            // Handlers are attached after the bindings are applied, so the SelectionChanged raised
            // by the initial WriteSelectedIndex does not reach the handler named in
            // SelectionChangedEvent.
            GotFocus += EventTools.ResolveHandler<RoutedEventHandler>(this, GotFocusEvent);
            SelectionChanged += EventTools.ResolveHandler<SelectionChangedEventHandler>(this, SelectionChangedEvent);

            base.SetIsFirstInitCompleted();
        }

        /// <summary>
        /// Empty so that a call through this override has no effect; OnFirstInit calls the base
        /// version itself once its bindings are applied and its handlers attached.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
            // Do nothing.
        }

        protected override void NotifyThisElementLoaded()
        {
            // Records the render instead of reporting loaded at once; NotifyWhenLoaded decides
            // whether the report can go out now.
            IsRendered = true;
            NotifyWhenLoaded();
        }

        private void NotifyWhenLoaded()
        {
            if (!IsLoaded && IsRendered)
            {
                // An invisible control renders no ChildContent, so there is no content to wait for
                // and being rendered is enough.
                if (IsContentLoaded || !IsVisible)
                {
                    IsLoaded = true;
                    base.NotifyThisElementLoaded();
                }
            }
        }

        //+ IContainer

        public ItemContainerGenerator<TItem> ItemContainerGenerator { get; }

        /// <summary>
        /// Returns the bound source collection itself, the same reference ReadItemsSource gives.
        /// </summary>
        public override ICollection Items => ReadItemsSource();

        //+ ICollectionControl

        public string ItemsSource
        {
            get
            {
                // Only a collection of strings is joined with ";", for example {"A","B","C"} gives
                // "A;B;C"; any other collection gives an empty string. An empty first item adds no
                // separator, so {"", "B"} gives "B".
                if (ItemsSourceField is ICollection<string> collection)
                {
                    string result = string.Empty;
                    foreach (string item in collection)
                    {
                        if (result.Length > 0)
                        {
                            result += ";";
                        }
                        result += item;
                    }
                    return result;
                }
                return string.Empty;
            }
        }

        public ICollection? ReadItemsSource()
        {
            return ItemsSourceField;
        }

        public void WriteItemsSource(ICollection? value)
        {
            // Compares by reference, so assigning the same collection again does nothing, while a
            // different collection rebuilds all tabs.
            if (ItemsSourceField != value)
            {
                // The change handler moves from the old collection to the new one, so only the
                // current source can add or remove tabs.
                if (ItemsSourceField is INotifyCollectionChanged oldCollection)
                {
                    oldCollection.CollectionChanged -= OnCollectionChanged;
                }

                ItemsSourceField = value;

                if (ItemsSourceField is INotifyCollectionChanged newCollection)
                {
                    newCollection.CollectionChanged += OnCollectionChanged;
                }

                // Every existing container is dropped and the whole new source is inserted from
                // index 0; OnCollectionAdd then requests the re-render.
                ItemContainerGenerator.Clear();

                if (ItemsSourceField?.Count > 0)
                {
                    OnCollectionAdd(0, ItemsSourceField);
                }
                else
                {
                    // A null or empty source leaves no tabs to insert, so the re-render has to be
                    // requested here instead.
                    TaskDispatcher.StateHasChangedAsync(this);
                }
            }
        }

        private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Each action needs its item list; a missing list throws ArgumentException, and Move
            // is not handled and throws NotSupportedException.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems is null) throw new ArgumentException(nameof(e.NewItems));
                    OnCollectionAdd(e.NewStartingIndex, e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems is null) throw new ArgumentException(nameof(e.OldItems));
                    OnCollectionRemove(e.OldStartingIndex, e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.OldItems is null) throw new ArgumentException(nameof(e.OldItems));
                    if (e.NewItems is null) throw new ArgumentException(nameof(e.NewItems));
                    OnCollectionReplace(e.NewStartingIndex, e.OldItems, e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    OnCollectionReset();
                    break;
                case NotifyCollectionChangedAction.Move:
                    throw new NotSupportedException("Move action not supported");
                default:
                    throw new ArgumentException(nameof(e.Action));
            }
        }

        private void OnCollectionAdd(int startingIndex, ICollection collection)
        {
            // An empty batch changes nothing and requests no re-render.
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

        /// <summary>
        /// Only the new items go to ReplaceRange, placed from NewStartingIndex; the old list is
        /// used only to check that it isn't empty.
        /// </summary>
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
            // Does nothing when no containers exist; otherwise it rebuilds every container from
            // the current source.
            if (!ItemContainerGenerator.IsEmpty)
            {
                ItemContainerGenerator.Clear();
                // A reset source may still hold items, e.g. after a sort, so they are read again.
                ItemContainerGenerator.InsertRange(0, ItemsSourceField!);
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        private void InitSelectedIndexField(int value)
        {
            // Also aligns SelectedContentIndex so the first render shows the content of the
            // initial tab.
            if (IsFirstInit)
            {
                SelectedIndexField = value;
                SelectedContentIndex = SelectedIndex;
            }
        }

        public int SelectedIndex
        {
            get => SelectedIndexField;
            // Used when the control itself changes the selection, for example on a mouse click:
            // only the field changes here, and the binding write, event and re-render follow in
            // the timer callback.
            set
            {
                if (SelectedIndexField != value)
                {
                    SelectedIndexField = value;
                    SelectedIndexChangedTimer.Change(TimeSpan.FromMilliseconds(1), Timeout.InfiniteTimeSpan);
                }
            }
        }

        public int ReadSelectedIndex()
        {
            return SelectedIndexField;
        }

        /// <summary>
        /// Called by the binding with a value from its source: it applies the index, content index
        /// and re-render at once and does not write back to the source.
        /// </summary>
        public void WriteSelectedIndex(int value)
        {
            if (SelectedIndexField != value)
            {
                this.SelectedIndexField = value;
                SelectedContentIndex = SelectedIndex;
                TaskDispatcher.StateHasChangedAsync(this);

                // Only a new value raises it, so the echo of a user's change raises nothing more.
                NotifySelectionChanged();
            }
        }

        private void SelectedIndexChangedTimerCallback(object? parameter)
        {
            // Timer callbacks run on a thread-pool thread, so the work is moved onto the
            // component's dispatcher with InvokeAsync.
            InvokeAsync(UpdateSelectedIndexBindingAndEvents);
        }
        public void UpdateSelectedIndexBindingAndEvents()
        {
            // Order: content index, then the source through the two-way binding, then the
            // SelectionChanged event, then the re-render. If the source sends the same value back,
            // WriteSelectedIndex finds nothing changed.
            SelectedContentIndex = SelectedIndex;

            BindingTree.UpdateSourceFromProperty(SelectedIndexBindingResolved);
            NotifySelectionChanged();
            TaskDispatcher.StateHasChangedAsync(this);
        }

        private void InitBackgroundField(Brush value)
        {
            // A brush from BackgroundColor or BackgroundFallbackValue counts only during first
            // init; afterwards only WriteBackground changes it.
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

        public void WriteBackground(Brush value)
        {
            // Re-renders only when the brush differs from the current one.
            if (BackgroundField != value)
            {
                BackgroundField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        protected override string DisplayType => string.Empty;

        public bool IsHidden
        {
            get
            {
                // Hidden here means the control's own Visibility is Hidden or its parent is an
                // ILayoutContainer that reports hidden; any other parent type is not consulted.
                if (this.Visibility == Visibility.Hidden)
                {
                    return true;
                }
                if (Parent is ILayoutContainer layoutContainer && layoutContainer.IsHidden)
                {
                    return true;
                }
                return false;
            }
        }

        public void NotifyContentLoaded()
        {
            // If the control has already rendered, this call completes the loaded report;
            // otherwise the report waits for NotifyThisElementLoaded.
            IsContentLoaded = true;
            NotifyWhenLoaded();
        }

        //+ RoutedEvent

        protected void OnGotFocus(FocusEventArgs args)
        {
            NotifyGotFocus();
        }

        protected void NotifyGotFocus()
        {
            // Raised from the onfocus handler of the rendered div.
            GotFocus?.Invoke(this, new(this));
        }

        public event RoutedEventHandler? GotFocus;

        //+ SelectionChangedEvent

        protected void NotifySelectionChanged()
        {
            SelectionChanged?.Invoke(this, new(this));
        }

        public override event SelectionChangedEventHandler SelectionChanged;

        //+ MouseDown

        public override void OnMouseDown(MouseEventArgs args, IItemContainer itemContainer)
        {
            // Passes the clicked container's index through the SelectedIndex setter, so clicking
            // the tab that is already selected changes nothing and raises no event.
            SelectedIndex = itemContainer.Index;
        }

        //+ ITabControl

        public bool FindChildByName(string name, out FrameworkElement? child)
        {
            // Returns false with a null child until SetContainer has supplied a container.
            if (Container is not null)
            {
                return Container.FindChildByName(name, out child);
            }
            else
            {
                child = null;
                return false;
            }
        }

        public void SetContainer(TabControlContent<TItem> container)
        {
            Container = container;
        }

        // IDisposable

        public override void Dispose()
        {
            // After disposal no further timer callbacks are scheduled.
            SelectedIndexChangedTimer.Dispose();
            // A source that outlives this control must not keep it alive or keep calling it.
            if (ItemsSourceField is INotifyCollectionChanged observable)
            {
                observable.CollectionChanged -= OnCollectionChanged;
            }
        }

        //+ Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The whole content is wrapped in a cascading value so child components receive this
            // control under the name "ParentControl"; when invisible the cascade wraps nothing.
            builder.OpenComponent<CascadingValue<TabControlElement<TItem>>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "Name", "ParentControl");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                if (IsVisible)
                {
                    content.OpenElement(4, "div");
                    // The grid stretches its children in both directions; FrameworkStyle supplies
                    // the remaining layout declarations.
                    content.AddAttribute(5, "style", "pointer-events: visible; display: grid; justify-items: stretch; align-items: stretch; " + FrameworkStyle);
                    // tabindex 0 lets the div take focus, so that onfocus fires.
                    content.AddAttribute(8, "tabindex", "0");
                    content.AddAttribute(9, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnGotFocus));
                    content.AddElementReferenceCapture(6, value => Self = value);
                    content.AddContent(7, ChildContent);
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
    }
}
