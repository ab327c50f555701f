/*
 * Renders the items of a parent ItemsControlElement<TItem> as a flex container, one child div per
 * item container held by the shared generator. On its first parameter set it resolves either a
 * fixed item template or a template selector, subscribes to the generator's events and replays the
 * existing containers, so each container gets its template and this object as its parent. It then
 * registers itself with the parent control through SetContainer. Template hosts report back
 * through NotifyTemplateLoaded, and the parent's NotifyContentLoaded is raised once, after the
 * first render and after every templated container has reported.
 */
using System;
using System.Collections;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WpfLayout.Blazor
{
  public class ItemsControlContent<TItem> : DependencyObject, IItemsControlContent, IDataTemplateParent where TItem : class
  {
    [Parameter]
    public CssAlignment HorizontalAlignment { get; set; } = CssAlignment.Center;
    [Parameter]
    public CssAlignment VerticalAlignment { get; set; } = CssAlignment.Center;

    [CascadingParameter]
    public override IFrameworkElementParent? Parent { get; set; }
    // HACK Tell associated ItemsControl that this control is actually the corresponding ItemsControlContent when bridging CSS.
    [CascadingParameter(Name = "ParentControl")]
    public ItemsControl? ParentControl { get; set; }

    public System.Collections.ICollection? Items => ParentItemsControl.Items;
    public ItemContainerGenerator<TItem> ItemContainerGenerator { get => ParentItemsControl.ItemContainerGenerator; }
    public ItemContainerCollection<TItem> ItemContainerList { get => this.ItemContainerGenerator.ItemContainerList; }
    
    // Data template hosting
    
    protected override async System.Threading.Tasks.Task OnParametersSetAsync()
    {
      // Template resolution runs before the base handler and is guarded by IsTemplateInitialized,
      // so repeated parameter sets do not resubscribe to the generator events.
      await InitItemTemplate();
      await base.OnParametersSetAsync();

      // The parent control is told about this content only on the first parameter set.
      if (IsContainerSet == false)
      {
        IsContainerSet = true;
        ParentItemsControl.SetContainer(this);
      }
    }

    protected override void OnAfterRender(bool firstRender)
    {
      base.OnAfterRender(firstRender);

      // IsRendered is set only here, so the loaded check cannot succeed before the first render
      // even if every template host has already reported.
      if (IsRendered == false)
      {
        IsRendered = true;
        NotifyWhenLoaded();
      }
    }

    private void NotifyWhenLoaded()
    {
      // Loaded is raised once, after the first render and once every templated container has
      // reported a template host. An empty or untemplated list is loaded right after its first
      // render.
      if (IsLoaded == false && IsRendered == true && AttachedTemplateTable.Count == ItemContainerList.FindAll(container => container.HasTemplate).Count)
      {
        IsLoaded = true;
        ParentItemsControl.NotifyContentLoaded();
      }
    }

    #region CSS Bridge

    public string PanelStyle
    {
      get
      {
        // Horizontal maps to row and any other orientation to column; for example, Horizontal
        // without wrap yields "flex-direction: row; flex-wrap: nowrap;".
        Orientation orientation = ParentItemsControl.PanelOrientation;
        string cssFlexDirection;
        if (orientation == Orientation.Horizontal)
        {
          cssFlexDirection = "row";
        }
        else
        {
          cssFlexDirection = "column";
        }
        string cssFlexWrap;
        if (ParentItemsControl.PanelWrap)
        {
          cssFlexWrap = "wrap";
        }
        else
        {
          cssFlexWrap = "nowrap";
        }
        return $"flex-direction: {cssFlexDirection}; flex-wrap: {cssFlexWrap};";
      }
    }

    #endregion
    
    /// <summary>
    /// The cast is redone on each access and throws when the cascaded ParentControl is null or is
    /// not an ItemsControlElement of the same TItem.
    /// </summary>
    private ItemsControlElement<TItem> ParentItemsControl =>
        ParentControl as ItemsControlElement<TItem> ??
        throw new InvalidOperationException($"ParentControl {ParentControl} inconsistent with its expected parent ItemsControl.");
    
    /// <summary>
    /// Only the roots of template hosts that have reported are searched, in dictionary order, and
    /// the first match wins; items rendered as plain spans are never searched.
    /// </summary>
    public bool FindChildByName(string name, out FrameworkElement? child)
    {
      foreach (var kvp in AttachedTemplateTable)
      {
        if (SelectorTools.FindChildByName(kvp.Value.Root, name, out child))
        {
          return true;
        }
      }
      child = null;
      return false;
    }

    
    #region Templating
    
    /// <summary>
    /// A non-empty ItemTemplateKey takes precedence over a template selector wherever both are
    /// checked.
    /// </summary>
    public bool HasTemplate => (ParentItemsControl.ItemTemplateKey.Length > 0);
    
    public bool HasTemplateSelector => (ParentItemsControl.ItemTemplateSelectorKey.Length > 0);

    /// <summary>
    /// Keyed by container, so a host that reports again for the same container replaces its entry
    /// and the count stays equal to the number of distinct containers that have reported.
    /// </summary>
    private Dictionary<ItemContainer<TItem>, IDataTemplateHost> AttachedTemplateTable = new();

    private bool IsContainerSet = false;
    private bool IsRendered = false;
    private bool IsLoaded = false;

    private bool IsTemplateInitialized = false;
    
    private DataTemplate? ResolvedItemTemplate = null;
    private TemplateSelector? ResolvedTemplateSelector = null;
    
    private async System.Threading.Tasks.Task InitItemTemplate()
    {
      if (IsTemplateInitialized)
      {
        return;
      }
      // The flag is set before the first await, so a call that arrives while the selector is still
      // initializing returns at once.
      IsTemplateInitialized = true;

      if (HasTemplate)
      {
        object? itemTemplate = ResourceTree.FindResource(ParentControl, ParentItemsControl.ItemTemplateKey);
        ResolvedItemTemplate = itemTemplate as DataTemplate ?? throw new NullReferenceException("Invalid data template resource key " + ParentItemsControl.ItemTemplateKey + ".");
      }
      else if (HasTemplateSelector)
      {
        object? templateSelector = ResourceTree.FindResource(ParentControl, ParentItemsControl.ItemTemplateSelectorKey);
        ResolvedTemplateSelector = templateSelector as TemplateSelector ?? throw new NullReferenceException("Invalid template selector resource key " + ParentItemsControl.ItemTemplateSelectorKey + ".");
        // The selector is initialized with the parent's DataContext before any item is replayed to
        // it.
        await ResolvedTemplateSelector.Init(ParentItemsControl.DataContext);
      }
      this.ItemContainerGenerator.ItemAdded += OnItemAdded;
      this.ItemContainerGenerator.ItemRemoved += OnItemRemoved;
      this.ItemContainerGenerator.CollectionReset += OnCollectionReset;
      // The handlers are attached only after the template or selector is resolved, and the replay
      // gives a template to containers created before the subscription.
      this.ItemContainerGenerator.NotifyExistingItems();
    }
    
    private void OnItemAdded(ItemContainer<TItem> itemContainer)
    {
      DataTemplate? template;
      TItem item = itemContainer.Item;
      // The template is chosen in this order: the fixed template, then the selector (which must
      // return one), then no template for string items, then a resource looked up by the item's
      // runtime type, which must exist.
      if (HasTemplate)
      {
        template = ResolvedItemTemplate;
      }
      else if (HasTemplateSelector)
      {
        DataTemplate? selectedTemplate = ResolvedTemplateSelector?.GetSelectedTemplate(item, this);
        if (selectedTemplate == null)
        {
          throw new NullReferenceException("Expected selector for item " + item + " (ItemsControl.Id="+ParentItemsControl.Id+").");
        }
        template = selectedTemplate;
      }
      else if (item is string)
      {
        // A null template makes the container render its item as text inside a span.
        template = null;
      }
      else
      {
        Type itemTypeRoot = item.GetType();
        object? resource;
        resource = ResourceTree.FindResourceByType(ParentControl, itemTypeRoot);
        template = resource as DataTemplate ?? throw new NullReferenceException("Data template for type " + itemTypeRoot + " not found.");
      }
      itemContainer.Template = template;
      itemContainer.SetParent(this);
    }
    
    private void OnItemRemoved(ItemContainer<TItem> itemContainer)
    {
    }
    
    void OnCollectionReset()
    {
    }
    
    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "style", "display: flex; " + PanelStyle);
      // When the parent has no Items, only the empty flex div is rendered.
      if (Items != null)
      {
        foreach (ItemContainer<TItem> itemContainer in ItemContainerList)
        {
          builder.OpenElement(2, "div");
          if (itemContainer.HasTemplate)
          {
            builder.OpenComponent<DynamicComponent>(3);
            builder.AddAttribute(4, "Type", itemContainer.HostType);
            builder.AddAttribute(5, "Parameters", itemContainer.ParameterDictionary);
            // Keying by container lets Blazor keep each hosted component with its container when
            // items are inserted or removed.
            builder.SetKey(itemContainer);
            builder.CloseComponent();
          }
          else
          {
            builder.OpenElement(6, "span");
            builder.AddContent(7, itemContainer.Item);
            builder.CloseElement();
          }
          builder.CloseElement();
        }
      }
      builder.CloseElement();
    }

    #endregion

    #region IItemsControlContent implementation
    
    public void NotifyTemplateLoaded(IDataTemplateHost dataTemplateHost)
    {
      // The host's HostReference must be an ItemContainer<TItem>, otherwise this throws.
      ItemContainer<TItem> itemContainer = (dataTemplateHost.HostReference as ItemContainer<TItem> ?? throw new NullReferenceException("Expected container for template " + dataTemplateHost + " (ItemsControl.Id="+ParentItemsControl.Id+")."));
      if (AttachedTemplateTable.ContainsKey(itemContainer) == false)
      {
        AttachedTemplateTable.Add(itemContainer, dataTemplateHost);
      }
      else
      {
        AttachedTemplateTable[itemContainer] = dataTemplateHost;
      }
      NotifyWhenLoaded();
    }
    
    /// <summary>
    /// Exposes the cascaded ParentControl through the interface.
    /// </summary>
    FrameworkElement? IItemsControlContent.ParentControl => ParentControl;

    #endregion
  }
}
