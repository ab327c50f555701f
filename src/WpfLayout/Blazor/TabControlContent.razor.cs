/*
 * Renders the header strip and the selected page of a TabControl, reading items, selection,
 * placement and template keys from the enclosing TabControlElement. On its first parameter set it
 * resolves header and content templates, subscribes to the item container generator and registers
 * itself as the parent's container. Each header is drawn as a DynamicComponent built from its
 * container, and the selected content through a template host found by key, selector or item type.
 * Template hosts report back through NotifyTemplateLoaded. Once the component has rendered and
 * every expected host has reported, it tells the parent control, once, that its content is loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace WpfLayout.Blazor;


/// <summary>Blazor component</summary>
public class TabControlContent<TItem> : DependencyObject, IItemsControlContent, IDataTemplateParent
    where TItem : class
{
    [CascadingParameter]
    public override IFrameworkElementParent? Parent { get; set; }

    /// <summary>
    /// Cascaded by name, so it binds to the value published as "ParentControl" rather than to any
    /// cascading TabControl matched by type.
    /// </summary>
    [CascadingParameter(Name = "ParentControl")]
    public TabControl? ParentControl { get; set; }

    public static readonly Brush ContentBorderBrush = new SolidColorBrush(Color.FromArgb(255, 172, 172, 172));

    public const string DefaultPlacement = "Top";

    [Parameter]
    public CssAlignment HorizontalAlignment { get; set; } = CssAlignment.Center;

    [Parameter]
    public CssAlignment VerticalAlignment { get; set; } = CssAlignment.Center;

    protected override async Task OnParametersSetAsync()
    {
        await InitTemplates();
        await base.OnParametersSetAsync();
        // OnParametersSetAsync runs again each time the parent re-renders with new parameters; the
        // flag limits SetContainer to the first pass.
        if (!IsContainerSet)
        {
            IsContainerSet = true;
            ParentTabControl.SetContainer(this);
        }
    }

    private bool IsContainerSet;


    private bool IsRendered;
    private bool IsLoaded;
    
    protected override void OnAfterRender(bool firstRender)
    {
        base.OnAfterRender(firstRender);
        // Only the first render starts the load check here; later checks come from
        // NotifyTemplateLoaded.
        if (!IsRendered)
        {
            IsRendered = true;
            NotifyWhenLoaded();
        }
    }

    private void NotifyWhenLoaded()
    {
        // All four conditions must hold, and IsLoaded flips only once, so NotifyContentLoaded
        // fires at most once even though this check runs after the first render and on every
        // template report. Example: with two templated headers and selected content, the third
        // host report after the first render triggers it.
        if (!IsLoaded && IsRendered && IsHeaderListLoaded && IsContentLoaded)
        {
            IsLoaded = true;
            ParentTabControl.NotifyContentLoaded();
        }
    }


    /// <summary>
    /// Picks one of four CSS classes. The header at SelectedHeaderIndex gets the selected variant,
    /// and the parent's IsNoStyleHeader flag switches to the nostyle family.
    /// </summary>
    public string HeaderClass(int index)
    {
        var isCurrent = index == SelectedHeaderIndex;
        if (ParentTabControl.IsNoStyleHeader)
            return isCurrent ? "tabcontrol-nostyle-header-selected" : "tabcontrol-nostyle-header-unselected";
        return isCurrent ? "tabcontrol-header-selected" : "tabcontrol-header-unselected";
    }

    /// <summary>
    /// Orders the header strip against the content area: Left gives "row", Right "row-reverse",
    /// Bottom "column-reverse", and "Top" or any other value "column". For example, "Bottom" yields
    /// "flex-direction: column-reverse;".
    /// </summary>
    public string HeaderAlignmentStyle =>
        "flex-direction: " + ParentTabControl.TabStripPlacement switch
        {
            "Left" => "row",
            "Right" => "row-reverse",
            "Bottom" => "column-reverse",
            _ => "column"
        } + ";";


    /// <summary>
    /// Headers stack vertically when the strip is on the left or right, and run in a row otherwise.
    /// </summary>
    public string HeaderItemsAlignmentStyle =>
        "flex-direction: " + ParentTabControl.TabStripPlacement switch
        {
            "Left" => "column",
            "Right" => "column",
            _ => "row"
        } + ";";


    protected virtual string ContentThicknessString => ControlTools.BorderThicknessString(ParentTabControl.BorderThickness, ContentBorderBrush);

    /// <summary>
    /// A background equal to Brushes.Transparent emits no declaration; any other brush is written
    /// in its string form.
    /// </summary>
    protected virtual string BackgroundString => ParentTabControl.Background == Brushes.Transparent ? string.Empty : $"background-color: {ParentTabControl.Background}; ";


    /// <summary>
    /// Every parent-derived property goes through this cast. A ParentControl that is null or not a
    /// TabControlElement of the same TItem throws InvalidOperationException on first use.
    /// </summary>
    private TabControlElement<TItem> ParentTabControl => ParentControl as TabControlElement<TItem> ?? throw new InvalidOperationException($"ParentControl {ParentControl} inconsistent with its expected parent TabControl.");

    public ICollection? Items => ParentTabControl.Items;

    public int SelectedHeaderIndex => ParentTabControl.SelectedIndex;

    public int SelectedContentIndex => ParentTabControl.SelectedContentIndex;

    public ItemContainerGenerator<TItem> ItemContainerGenerator => ParentTabControl.ItemContainerGenerator;
    public ItemContainerCollection<TItem> ItemContainerList => ItemContainerGenerator.ItemContainerList;

    /// <summary>
    /// Searches only the roots of the header template hosts, in the table's enumeration order, and
    /// returns the first match; the content host is not searched.
    /// </summary>
    public bool FindChildByName(string name, out FrameworkElement? child)
    {
        foreach (var (container, dataTemplateHost) in AttachedHeaderTemplateHostTable)
        {
            if (SelectorTools.FindChildByName(dataTemplateHost.Root, name, out child))
                return true;
        }
        child = null;
        return false;
    }


    private bool IsTemplateInitialized;

    /// <summary>
    /// Templates are resolved before the handlers are attached and before NotifyExistingItems.
    /// Items announced from then on therefore find ResolvedHeaderTemplate or the selector already
    /// set.
    /// </summary>
    private async Task InitTemplates()
    {
        if (IsTemplateInitialized)
            return;
        IsTemplateInitialized = true;
        await InitHeaderTemplate();
        await InitContentTemplate();
        ItemContainerGenerator.ItemAdded += OnItemAdded;
        ItemContainerGenerator.ItemRemoved += OnItemRemoved;
        ItemContainerGenerator.CollectionReset += OnCollectionReset;
        // Called after the handlers are attached, so anything it raises reaches OnItemAdded.
        ItemContainerGenerator.NotifyExistingItems();
    }

    private void OnItemAdded(ItemContainer<TItem> itemContainer)
    {
        ItemAddedSelectHeader(itemContainer);
    }

    private void OnItemRemoved(ItemContainer<TItem> itemContainer)
    {
    }

    private void OnCollectionReset()
    {
    }

    public bool HasHeaderTemplate => ParentTabControl.HeaderTemplateKey.Length > 0;

    public bool HasHeaderTemplateSelector => ParentTabControl.HeaderTemplateSelectorKey.Length > 0;


    private DataTemplate? ResolvedHeaderTemplate;
    private TemplateSelector? ResolvedHeaderTemplateSelector;

    /// <summary>
    /// A template key takes precedence over a selector. With neither set, nothing is resolved here,
    /// and headers fall back to a lookup by item type when each item is added.
    /// </summary>
    private async Task InitHeaderTemplate()
    {
        if (HasHeaderTemplate)
        {
            var resourceKey = ParentTabControl.HeaderTemplateKey;
            ResolvedHeaderTemplate = (ResourceTree.FindResource(ParentControl, resourceKey) as DataTemplate)! ?? throw new NullReferenceException("Invalid header data template resource key " + resourceKey + ".");
        }
        else if (HasHeaderTemplateSelector)
        {
            var resourceKey = ParentTabControl.HeaderTemplateSelectorKey;
            ResolvedHeaderTemplateSelector = (ResourceTree.FindResource(ParentControl, resourceKey) as TemplateSelector)! ?? throw new NullReferenceException("Invalid header template selector resource key " + resourceKey + ".");
            // The selector is initialized with the parent's DataContext before any item asks it
            // for a template.
            await ResolvedHeaderTemplateSelector.Init(ParentTabControl.DataContext);
        }
    }

    /// <summary>
    /// Chooses the header template with this precedence: explicit template, then selector, then a
    /// DataTemplate registered for the item's runtime type. A string item gets no template. A null
    /// selector result or a missing type template throws NullReferenceException. The container then
    /// receives the template and this component as its parent.
    /// </summary>
    private void ItemAddedSelectHeader(ItemContainer<TItem> itemContainer)
    {
        DataTemplate? resolvedHeaderTemplate;
        var item = itemContainer.Item;
        if (HasHeaderTemplate)
            resolvedHeaderTemplate = ResolvedHeaderTemplate;
        else if (HasHeaderTemplateSelector)
            resolvedHeaderTemplate = (ResolvedHeaderTemplateSelector?.GetSelectedTemplate(item, this)) ?? throw new NullReferenceException($"Expected header selector for item {item} (TabControl.Id={ParentTabControl.Id}).");
        else if (item is not string)
        {
            var itemType = item.GetType();
            resolvedHeaderTemplate = (ResourceTree.FindResourceByType(ParentControl, itemType) as DataTemplate) ?? throw new NullReferenceException($"Header data template for type {itemType} not found.");
        }
        else resolvedHeaderTemplate = null;
        itemContainer.Template = resolvedHeaderTemplate;
        itemContainer.SetParent(this);
    }

    /// <summary>
    /// Maps each header container to the host that reported for it. A repeated report replaces the
    /// entry rather than adding one, so the count stays comparable to the number of templated
    /// containers in IsHeaderListLoaded.
    /// </summary>
    private readonly Dictionary<ItemContainer<TItem>, IDataTemplateHost> AttachedHeaderTemplateHostTable = new();

    /// <summary>
    /// True once every container with a header template has reported a header host. With zero
    /// items it is true at once, since 0 == 0.
    /// </summary>
    private bool IsHeaderListLoaded => AttachedHeaderTemplateHostTable.Count == ItemContainerList.FindAll(container => container.HasTemplate).Count;

    public bool HasContentTemplate => ParentTabControl.ContentTemplateKey.Length > 0;

    public bool HasContentTemplateSelector => ParentTabControl.ContentTemplateSelectorKey.Length > 0;

    private DataTemplate? ResolvedContentTemplate;
    private TemplateSelector? ResolvedContentTemplateSelector;

    /// <summary>
    /// Uses the same precedence as headers: key, then selector. The lookup by type for content
    /// happens later, in ContentTemplateHostType, because it depends on the item currently
    /// selected.
    /// </summary>
    public async Task InitContentTemplate()
    {
        if (HasContentTemplate)
        {
            var resourceKey = ParentTabControl.ContentTemplateKey;
            ResolvedContentTemplate = (ResourceTree.FindResource(Parent, resourceKey) as DataTemplate) ?? throw new NullReferenceException("Invalid content data template resource key " + resourceKey);
        }
        else if (HasContentTemplateSelector)
        {
            var resourceKey = ParentTabControl.ContentTemplateSelectorKey;
            ResolvedContentTemplateSelector = (ResourceTree.FindResource(ParentControl, resourceKey) as TemplateSelector)! ?? throw new NullReferenceException("Invalid content template selector resource key " + resourceKey + ".");
            await ResolvedContentTemplateSelector.Init(ParentTabControl.DataContext);
        }
    }

    /// <summary>
    /// False when there are no items or SelectedContentIndex is negative or past the last item.
    /// </summary>
    public bool HasContent => Items is not null && SelectedContentIndex >= 0 && SelectedContentIndex < Items.Count;

    public object? Content
    {
        get
        {
            // Walks Items by enumeration because ICollection has no indexer. Example: index 2 over
            // a, b, c compares 2, then 1, then 0, and returns c; an index past the end returns
            // null.
            if (Items is not null && Items.Count > 0)
            {
                var contentIndex = SelectedContentIndex;
                if (contentIndex >= 0)
                    foreach (var item in Items)
                        if (contentIndex-- == 0)
                            return item;
            }
            return null;
        }
    }

    /// <summary>
    /// Setting HostReference to this lets NotifyTemplateLoaded tell the content host apart from
    /// header hosts, whose reference is their container.
    /// </summary>
    public Dictionary<string, object?> ContentParameterDictionary => new()
    {
        { "Parent", this },
        { "DataContext", Content },
        { "HostReference", this },
    };

    /// <summary>
    /// True when nothing is selected, so an empty tab control can still finish loading.
    /// </summary>
    private bool IsContentLoaded => !HasContent || AttachedContentTemplateHost is not null;

    private IDataTemplateHost? AttachedContentTemplateHost;

    /// <summary>
    /// Resolves the host type for the current Content. Each of these cases leaves the template null
    /// and throws: string Content with no key or selector, a null selector result, or a missing
    /// type template. A template without a Layout also throws. The render code reads this only when
    /// HasContent is true.
    /// </summary>
    public Type ContentTemplateHostType
    {
        get
        {
            DataTemplate? resolvedContentTemplate = null;
            var content = Content;
            if (content is not null)
            {
                if (HasContentTemplate)
                    resolvedContentTemplate = ResolvedContentTemplate;
                else if (HasContentTemplateSelector)
                    resolvedContentTemplate = ResolvedContentTemplateSelector?.GetSelectedTemplate(content, this);
                else if (content is not string)
                {
                    var type = content.GetType();
                    resolvedContentTemplate = ResourceTree.FindResourceByType(ParentControl, type) as DataTemplate;
                }
            }
            if (resolvedContentTemplate is null)
                throw new NullReferenceException($"Content data template for selected item '{Content}' not found.");
            var result = resolvedContentTemplate?.Layout;
            if (result is null)
                throw new NullReferenceException($"Invalid data template host type (Id={ParentTabControl.Id}).");
            return result;
        }
    }

    FrameworkElement IItemsControlContent.ParentControl => ParentControl;

    public void NotifyTemplateLoaded(IDataTemplateHost dataTemplateHost)
    {
        // Hosts built from ContentParameterDictionary carry this as HostReference. Any other host
        // must belong to an ItemContainer, or the cast throws.
        if (dataTemplateHost.HostReference == this)
            AttachedContentTemplateHost = dataTemplateHost;
        else
        {
            var container = dataTemplateHost.HostReference as ItemContainer<TItem> ?? throw new NullReferenceException($"Expected container for template {dataTemplateHost} (TabControl.Id={ParentTabControl.Id}).");
            if (!AttachedHeaderTemplateHostTable.ContainsKey(container))
                AttachedHeaderTemplateHostTable.Add(container, dataTemplateHost);
            else AttachedHeaderTemplateHostTable[container] = dataTemplateHost;
        }
        // Each report may supply the last missing piece, so the loaded check runs again here.
        NotifyWhenLoaded();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The outer flex box holds the header strip and the content area, in the direction set by
        // HeaderAlignmentStyle.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: flex; " + HeaderAlignmentStyle + " align-items: stretch;");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "display: flex; " + HeaderItemsAlignmentStyle + " justify-items: stretch; align-items: stretch; padding-left: 2px;");
        if (Items is not null)
        {
            var headerIndex = 0;
            foreach (var container in ItemContainerList)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", HeaderClass(headerIndex));
                // Mouse-down on a header is passed to that header's container through OnMouseDown.
                builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, container.OnMouseDown));
                if (container.HasTemplate)
                {
                    builder.OpenComponent<DynamicComponent>(7);
                    builder.AddAttribute(8, "Type", container.HostType);
                    builder.AddAttribute(9, "Parameters", container.ParameterDictionary);
                    // Keying by container keeps each header host matched to its item when items
                    // are added, removed or reordered.
                    builder.SetKey(container);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(10, "span");
                    // A header without a template shows the item itself as text.
                    builder.AddContent(11, container.Item);
                    builder.CloseElement();
                }
                builder.CloseElement();
                headerIndex++;
            }
        }
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "style", "flex: 1; display: grid; justify-items: stretch; align-items: stretch; " + ContentThicknessString + " " + BackgroundString);
        if (HasContent)
        {
            builder.OpenComponent<DynamicComponent>(14);
            builder.AddAttribute(15, "Type", ContentTemplateHostType);
            builder.AddAttribute(16, "Parameters", ContentParameterDictionary);
            // Keying by SelectedContentIndex makes a change of selection replace the content host
            // instead of reusing it with new parameters.
            builder.SetKey(SelectedContentIndex);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }
}
